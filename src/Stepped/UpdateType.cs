namespace Stepped
{
	/// <summary>
	/// The loop a stepped function runs in.
	/// </summary>
	public enum UpdateType
	{
		Update,
		LateUpdate
	}
}
