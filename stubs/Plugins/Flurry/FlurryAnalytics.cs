// Stand-in for the Flurry analytics plug-in: a session and events are written to the log, nothing is sent.
using UnityEngine;

public static class FlurryAnalytics
{
	public static void startSession(string apiKey)
	{
		Debug.Log("Flurry: session started");
	}

	public static void logEvent(string eventName)
	{
		Debug.Log("Flurry: " + eventName);
	}
}
