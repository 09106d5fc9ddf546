using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

// SocialNetworkManager provides a simple interface to social activities
// You can create achievements and leaderboards in the iTunes terminal here:
// https://itunesconnect.apple.com/WebObjects/iTunesConnect.woa

public class SocialNetworkManager : SingletonBehaviour<SocialNetworkManager>
{
	public 	bool				useGameCenter = true;
	public  bool				showDefaultAchievementCompletionBanner = true;

	public Action onAuthenticationFail;	
	public Action onBeginAuthenticate;	
	public Action onEndAuthenticate;
	
	// Use GameCenter on iOS. Make sure you have localized your ID's 
	public override void Awake()
	{
		base.Awake();
		
		// Check this singleton is being removed for being a duplicate
		if( SocialNetworkManager.instance.gameObject != gameObject)
			return;
		
		DontDestroyOnLoad( gameObject );

		#if UNITY_IOS
		useGameCenter = true;
		#else
		useGameCenter = false;
		#endif

		// Singleton performs initial auth process
		Social.localUser.Authenticate((bool result) =>
		{
			StartCoroutine( AuthenticateReturn(result) );
		});
	}

	// Enable an autometed login to defined achievements.
	public void OpenAchievements()
	{
		// It's authenticated, load the achievement menu
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
			return;
		}
		
		if(onBeginAuthenticate != null)
		{
			onBeginAuthenticate();	
		}
		
		// Authenticate and then show results on the achievements
		Social.localUser.Authenticate((bool result) =>
		{ 
			StartCoroutine( AuthenticateReturn(result, Social.ShowAchievementsUI));
		});
	}	
	
	public void OpenLeaderboard()
	{
		// It's authenticated, load the leaderboard menu
		if (Social.localUser.authenticated)
		{
			Social.ShowLeaderboardUI();
			return;
		}
		
		if(onBeginAuthenticate != null)
		{
			onBeginAuthenticate();	
		}
		
		// Authenticate and then show the leaderboard
		Social.localUser.Authenticate((bool result) =>
		{ 
			StartCoroutine( AuthenticateReturnLeaderboard(result, Social.ShowLeaderboardUI));
		});
	}
	
	IEnumerator AuthenticateReturnLeaderboard( bool result, Action actionOnSuccess = null)
	{
		if(onEndAuthenticate != null)
		{
			onEndAuthenticate();	
		}
		
		if( result == true)
		{

			if( LeaderboardManager.hasInstance)
			{
				LeaderboardManager.instance.ReportAllScores();
			}
				
			if(actionOnSuccess != null)
			{
				actionOnSuccess();	
			}
		} else 
		{
			yield return 0;
			
			if(onAuthenticationFail != null)
			{
				onAuthenticationFail();	
			}

			DebugUtils.LogError("Failed to authenticate user ( leaderboard )");
		}
		
		yield return 0;
	}
	
	// General authenticate return function
	IEnumerator AuthenticateReturn( bool result, Action actionOnSuccess = null)
	{
		if(onEndAuthenticate != null)
		{
			onEndAuthenticate();	
		}
		
		if( result == true)
		{
			if( AchievementManager.hasInstance)
			{
				AchievementManager.instance.ReportProgressOnAll();
			}
				
			if(actionOnSuccess != null)
			{
				actionOnSuccess();	
			}
		} else 
		{
			yield return 0;
			
			if(onAuthenticationFail != null)
			{
				onAuthenticationFail();	
			}

			DebugUtils.LogError("Failed to authenticate user ( achievements )");
		}
		
		yield return 0;
	}
	
	// -------------------------------------------------------------------------------------------
	public void ReportScore( string leaderboardId, long scoreValue )
	{
		Action<bool> resultCallback =  delegate(bool success)
		{
			DebugUtils.LogError("Reported score result: " + (success ? " SUCCESS" : "FAIL") );	
		};
		
		// instance types: GameCenterPlatform or Local (doesn't work on Local)
		Social.ReportScore(scoreValue , leaderboardId, resultCallback );
	}
	
	
	public void LoadScores(string leaderboardID)
	{
		var resultCallback = new Action<IScore[]>  (
				
				delegate(IScore[] scores)
				{
					if (scores.Length>0)
					{
						DebugUtils.Log("Got " + scores.Length + " scores");
						string scoreString = "Leaderboard:\n";
						foreach (IScore score in scores)
						{
							scoreString += "\t" + score.userID + " " + score.formattedValue + " " + score.date + "\n";
						}

						DebugUtils.Log(scoreString);
					}
					else
						DebugUtils.Log("No scores loaded");
				}
		);

		Social.LoadScores( leaderboardID, resultCallback );
	}
	
	private void LeaderboardReportResult( bool result)
	{
		DebugUtils.Log("Returned from reporting score: " + result);
	}
	
	private void LeaderboardLoadResult( IScore result)
	{
		DebugUtils.Log("Load score report result: " + result.value );	
	}

	public void ReportAchievement(string achievementID, double progress)
	{
		// Use this function to create a delegate on the action, submit it to social platform
		var reportCallback = new Action<bool>(AchievementReportResult);
		
		if( Social.Active.GetType() != typeof(UnityEngine.SocialPlatforms.Local))
		{
			Social.ReportProgress(achievementID, progress, reportCallback);
		}
	}
	
	// used in the function above
	void AchievementReportResult(bool result)
	{
	}
	
	public void OutputAchievements(IAchievementDescription[] list)
	{
		DebugUtils.Log ("achievements..........");
		
		foreach(IAchievementDescription achievement in list)
		{

			DebugUtils.Log(achievement.id);
		}
	}

	public void GetAchievementsProgress(System.Action<IAchievement[]> callback)
	{
		Social.LoadAchievements(callback);
	}

	public void ResetAchievements()
	{
		// Only on iOS, this is overridden
		if( useGameCenter )
			GameCenterPlatform.ResetAllAchievements(DebugResult);
	}

			
	private void DebugResult(bool result)
	{
		DebugUtils.Log("Debug Social Callback - Returned: " + result.ToString());
	}
}
