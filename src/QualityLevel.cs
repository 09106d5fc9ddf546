/// <summary>
/// The game's own detail levels, from the weakest devices up.
/// </summary>
public enum QualityLevel
{
	Low,
	Medium
}
