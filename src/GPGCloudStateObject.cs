/// <summary>
/// Groups an integer key with a data string and a state version string.
/// </summary>
public struct GPGCloudStateObject
{
	public int key;
	
	public string data;
	
	public string currentStateVersion;
}
