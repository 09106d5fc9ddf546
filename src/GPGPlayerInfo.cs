/// <summary>
/// Pairs name and ID strings with a long retrievedTimestamp value.
/// </summary>
public struct GPGPlayerInfo
{
	public string playerName;
	
	public string playerID;	
	
	
	public long retrievedTimestamp;
}
