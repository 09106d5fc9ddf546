/// <summary>
/// The languages the game's strings and fonts come in, by their two-letter codes.
/// </summary>
public enum LanguageCode
{
	EN
}
