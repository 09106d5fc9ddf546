/*
 * Tests AchievementManager against a DevicePlatform installed as Social.Active. Launch seeds that
 * platform, clears its report log and starts the scene's social managers, so each test sees only
 * what the manager itself reports. The tests cover merging platform progress into the store,
 * unlock events, reports to the platform, progress kept across EngineHost.Reset, refusal to lower
 * progress, a saved total score reaching the leaderboard, and a Google Play unlock refused without
 * sign-in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementTests : EngineTest
{
	const string FinishGame = "<ACHIEVEMENT_ID_FINISH_GAME>";
	const string FinishHard = "<ACHIEVEMENT_ID_FINISH_HARD>";

	/// <summary>
	/// Holds the platform from the latest Launch, so a test reads the reports made after that
	/// launch.
	/// </summary>
	DevicePlatform platform;

	/// <summary>The scene's social objects, started on a device whose platform may already hold progress.</summary>
	AchievementManager Launch(params string[] completedOnPlatform)
	{
		Social.Active = platform = new DevicePlatform();
		Social.localUser.Authenticate(null);
		foreach (string id in completedOnPlatform)
		{
			// A report of 100 is how a device marks an achievement as already completed before the
			// game starts.
			Social.ReportProgress(id, 100, null);
		}
		// Clearing here leaves only the manager's own reports in the log, so the Contains and Last
		// checks below cannot match these seeded ones.
		platform.reports.Clear();
		new GameObject("SocialNetworkManager").AddComponent<SocialNetworkManager>();
		var manager = new GameObject("AchievementManager").AddComponent<AchievementManager>();
		Frames(2);
		return manager;
	}

	static int Progress(AchievementManager manager, string id)
	{
		// Single throws unless exactly one achievement has the id, so this also checks that ids in
		// the store are unique.
		return manager.achievementStore.achievements.Single(a => a.id == id).progressValue;
	}

	[Fact]
	public void ProgressIsMergedWithThePlatformUnlockedReportedAndKeptForTheNextRun()
	{
		var manager = Launch(FinishGame);
		Assert.Equal(7, manager.achievementStore.achievements.Length);
		// The platform's 100 shows up in the store as progress 1, and the manager reports it back
		// as 100 on the next assert.
		Assert.Equal(1, Progress(manager, FinishGame));
		Assert.Contains(new KeyValuePair<string, double>(FinishGame, 100), platform.reports);

		var unlocked = new List<string>();
		manager.onAchievementUnlocked += unlocked.Add;
		manager.IncrementProgressForAchievement(FinishHard);
		manager.IncrementProgressForAchievement(FinishHard);
		// One entry after two increments shows that the second increment, made on an unlocked
		// achievement, raised no further event.
		Assert.Equal(new[] { FinishHard }, unlocked);
		Assert.Equal(new KeyValuePair<string, double>(FinishHard, 100), platform.reports.Last());

		EngineHost.Reset();
		// The new platform holds no progress, so both values of 1 must come from what the manager
		// saved in the first run.
		manager = Launch();
		Assert.Equal(1, Progress(manager, FinishGame));
		Assert.Equal(1, Progress(manager, FinishHard));
	}

	[Fact]
	public void ThePlatformNeverLowersProgressAndOnlyACrossingUnlocks()
	{
		var manager = Launch();
		manager.SetProgressForAchievement(FinishGame, 1);
		manager.SetMaximumProgressForAchievement(FinishGame, 0f);
		// Setting the maximum to 0 after progress reached 1 leaves the progress at 1.
		Assert.Equal(1, Progress(manager, FinishGame));

		var unlocked = new List<string>();
		manager.onAchievementUnlocked += unlocked.Add;
		manager.SetProgressForAchievement(FinishGame, 2);
		manager.IncrementProgressForAchievement(FinishHard, -1);
		// Setting 2 on an already completed achievement and adding -1 to one at 0 are neither
		// crossings, so neither unlocks, and progress does not go below 0.
		Assert.Empty(unlocked);
		Assert.Equal(0, Progress(manager, FinishHard));

		manager.ResetAllAchievementsManually();
		Assert.All(manager.achievementStore.achievements, a => Assert.Equal(0, a.progressValue));
		// After the reset every achievement is at 0 again, so going from 0 to 1 unlocks a second
		// time.
		manager.SetProgressForAchievement(FinishGame, 1);
		Assert.Equal(new[] { FinishGame }, unlocked);
	}

	[Fact]
	public void TheSavedTotalScoreIsReportedOnTheNextRun()
	{
		Launch();
		new GameObject("LeaderboardManager").AddComponent<LeaderboardManager>();
		Frames(1);
		// The first run ends here with its total score saved; nothing is reported to the second
		// run's new platform until its LeaderboardManager starts.
		EngineHost.Reset();

		Launch();
		new GameObject("LeaderboardManager").AddComponent<LeaderboardManager>();
		Frames(1);
		UnityEngine.SocialPlatforms.IScore[] scores = null;
		Social.LoadScores("TotalScores", s => scores = s);
		// The callback has already set scores by this point, and Single needs exactly one score on
		// the board.
		Assert.Equal(1, scores.Single().value);
	}

	[Fact]
	public void AGooglePlayUnlockIsRefusedWithoutSignInAndPlayGoesOn()
	{
		PhoneBuild();
		new GameObject("GPGManager").AddComponent<GPGManager>();
		var warnings = new List<string>();
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); });
		Application.platform = RuntimePlatform.Android;
		// The platform is Android only for this call; the finally puts back LinuxPlayer and
		// removes the log callback even if the call throws, because both are static and would
		// carry into later tests.
		try
		{
			GameSession.UnlockAchievement(FinishGame);
		}
		finally
		{
			Application.platform = RuntimePlatform.LinuxPlayer;
			Application.RegisterLogCallback(null);
		}
		Assert.Contains("Cannot unlock achievement " + FinishGame + ": not signed in to Google Play", warnings);
	}
}
