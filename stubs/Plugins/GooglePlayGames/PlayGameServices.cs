// Stand-in for the Google Play game services plug-in's sign-in and achievements API. Sign-in is
// always refused: authenticate answers through authenticationFailedEvent, so no player is ever
// signed in and nothing is shown or unlocked.
using System;

public static class PlayGameServices
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;

	public static bool isSignedIn()
	{
		return false;
	}

	public static void authenticate()
	{
		if (authenticationFailedEvent != null)
		{
			authenticationFailedEvent("Sign-in to Google Play is not available");
		}
	}

	public static void showAchievements()
	{
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
	}
}
