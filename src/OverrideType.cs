/// <summary>
/// How a SpriteTextOverrideParameters entry is applied: Set assigns its values to the sprite text
/// (SpriteTextParameters.SetSpriteText), Modify combines them with the current ones
/// (SpriteTextParameters.ModifySpriteText).
/// </summary>
public enum OverrideType
{
	Set,
	Modify
}
