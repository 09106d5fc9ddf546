/// <summary>
/// The game's analytics events, logged and handed to the analytics backend.
/// </summary>
public static class Analytics
{
	/// <summary>
	/// Marks the start of a run of the game.
	/// </summary>
	public static void StartGame()
	{
		Event("GameStarted");
	}

	public static void Event(string eventName)
	{
		DebugUtils.Log("Analytics event", eventName);
		FlurryAnalyticsBackend.LogEvent(eventName);
	}
}
