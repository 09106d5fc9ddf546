/// <summary>
/// The layers the game's objects sit on, and masks of them for casts and cameras.
/// </summary>
public static class LayerPresets
{
	public const int UI = 5;
	public const int World = 8;
	public const int Door = 9;
	public const int Monster = 10;
	public const int Prop = 11;
	public const int Player = 12;
	public const int Corpse = 13;
	public const int NetworkPrediction = 14;
	public const int Sound = 15;
	public const int Distortion = 16;

	public const int UIMask = 1 << UI;
	public const int WorldMask = 1 << World;
	public const int DoorMask = 1 << Door;
	public const int MonsterMask = 1 << Monster;
	public const int PropMask = 1 << Prop;
	public const int PlayerMask = 1 << Player;
	public const int DistortionMask = 1 << Distortion;
}
