using UnityEngine;

/// <summary>
/// Google Play achievements for the menus and GameSession. Both need a signed-in player; the
/// pause menu signs in through GPGSMultiplayerBackend first.
/// </summary>
public class GPGManager : MonoBehaviour
{
	public void ShowAchievements()
	{
		if( !PlayGameServices.isSignedIn() )
		{
			DebugUtils.LogWarning( "Cannot show achievements: not signed in to Google Play" );
			return;
		}

		PlayGameServices.showAchievements();
	}

	/// <summary>
	/// Shows Google Play's own completion notice.
	/// </summary>
	public void UnlockAchievement( string achievementId )
	{
		if( !PlayGameServices.isSignedIn() )
		{
			DebugUtils.LogWarning( "Cannot unlock achievement " + achievementId + ": not signed in to Google Play" );
			return;
		}

		PlayGameServices.unlockAchievement( achievementId, true );
	}
}
