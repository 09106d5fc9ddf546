/// <summary>
/// Sends the game's analytics events to Flurry once Init has started a session with the build's
/// key; before that, and in builds with no key, events are not sent.
/// </summary>
public static class FlurryAnalyticsBackend
{
	private static bool _started;

	public static void Init(string apiKey)
	{
		if (_started || string.IsNullOrEmpty(apiKey))
		{
			return;
		}
		FlurryAnalytics.startSession(apiKey);
		_started = true;
	}

	public static void LogEvent(string eventName)
	{
		if (_started)
		{
			FlurryAnalytics.logEvent(eventName);
		}
	}
}
