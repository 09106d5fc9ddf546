/// <summary>
/// Saved data kept apart from the numbered save slots.
/// </summary>
public enum SaveDataType
{
	ACHIEVEMENTS,
	LEADERBOARD
}
