// Stand-in for the Unity engine: Social, as Unity's Local platform: the local user signs in, achievement progress and
// scores are kept in memory and answered through the callbacks, and the platform's own screens show nothing.
// GameCenterPlatform is Apple's platform, which is not here, so what it is asked fails.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}

	public interface IAchievementDescription
	{
		string id { get; set; }
		string title { get; }
		Texture2D image { get; }
		string achievedDescription { get; }
		string unachievedDescription { get; }
		bool hidden { get; }
		int points { get; }
	}

	public interface IScore
	{
		void ReportScore(Action<bool> callback);
		string leaderboardID { get; set; }
		long value { get; set; }
		DateTime date { get; }
		string formattedValue { get; }
		string userID { get; }
		int rank { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		IAchievement CreateAchievement();
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadScores(string leaderboardID, Action<IScore[]> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
		void Authenticate(ILocalUser user, Action<bool> callback);
		void LoadFriends(ILocalUser user, Action<bool> callback);
	}

	public sealed class Local : ISocialPlatform
	{
		sealed class LocalUser : ILocalUser
		{
			internal bool m_Authenticated;

			public string userName { get { return "Local User"; } }
			public string id { get { return "1000"; } }
			public bool isFriend { get { return false; } }
			public UserState state { get { return UserState.Online; } }
			public Texture2D image { get { return null; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }
			public bool authenticated { get { return m_Authenticated; } }
			public bool underage { get { return false; } }
			public void Authenticate(Action<bool> callback) { Social.Active.Authenticate(this, callback); }
			public void LoadFriends(Action<bool> callback) { Social.Active.LoadFriends(this, callback); }
		}

		sealed class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
			public bool hidden { get { return false; } }
			public DateTime lastReportedDate { get; internal set; }
			public void ReportProgress(Action<bool> callback) { Social.Active.ReportProgress(id, percentCompleted, callback); }
		}

		sealed class Score : IScore
		{
			public string leaderboardID { get; set; }
			public long value { get; set; }
			public DateTime date { get; internal set; }
			public string formattedValue { get { return value.ToString(); } }
			public string userID { get; internal set; }
			public int rank { get; internal set; }
			public void ReportScore(Action<bool> callback) { Social.Active.ReportScore(value, leaderboardID, callback); }
		}

		readonly LocalUser m_User = new LocalUser();
		readonly List<Achievement> m_Achievements = new List<Achievement>();
		readonly List<Score> m_Scores = new List<Score>();

		public ILocalUser localUser { get { return m_User; } }

		bool VerifyUser()
		{
			if (m_User.m_Authenticated) return true;
			Debug.LogError("Must authenticate first");
			return false;
		}

		static void Answer(Action<bool> callback, bool result)
		{
			if (callback != null) callback(result);
		}

		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			((LocalUser)user).m_Authenticated = true;
			Answer(callback, true);
		}

		public void LoadFriends(ILocalUser user, Action<bool> callback) { Answer(callback, VerifyUser()); }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!VerifyUser())
			{
				Answer(callback, false);
				return;
			}
			Achievement a = m_Achievements.Find(x => x.id == achievementID);
			if (a == null) m_Achievements.Add(a = new Achievement { id = achievementID });
			a.percentCompleted = Math.Max(a.percentCompleted, progress);
			a.lastReportedDate = DateTime.Now;
			Answer(callback, true);
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (VerifyUser() && callback != null) callback(new IAchievementDescription[0]);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (VerifyUser() && callback != null) callback(m_Achievements.ToArray());
		}

		public IAchievement CreateAchievement() { return new Achievement(); }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!VerifyUser())
			{
				Answer(callback, false);
				return;
			}
			m_Scores.Add(new Score { leaderboardID = board, value = score, date = DateTime.Now, userID = m_User.id });
			List<Score> onBoard = m_Scores.FindAll(s => s.leaderboardID == board);
			onBoard.Sort((a, b) => b.value.CompareTo(a.value));
			for (int i = 0; i < onBoard.Count; i++) onBoard[i].rank = i + 1;
			Answer(callback, true);
		}

		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			if (!VerifyUser() || callback == null) return;
			List<Score> onBoard = m_Scores.FindAll(s => s.leaderboardID == leaderboardID);
			onBoard.Sort((a, b) => a.rank.CompareTo(b.rank));
			callback(onBoard.ToArray());
		}

		public void ShowAchievementsUI() { Debug.Log("ShowAchievementsUI not implemented"); }

		public void ShowLeaderboardUI() { Debug.Log("ShowLeaderboardUI not implemented"); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	/// <summary>Game Center, which is not here: its requests fail.</summary>
	public sealed class GameCenterPlatform
	{
		public static void ResetAllAchievements(Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public static void ShowDefaultAchievementCompletionBanner(bool value) { }

		public static void ShowLeaderboardUI(string leaderboardID, int timeScope) { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_Active;

		public static ISocialPlatform Active
		{
			get { return s_Active ?? (s_Active = new Local()); }
			set { s_Active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { Active.LoadAchievementDescriptions(callback); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void LoadScores(string leaderboardID, Action<IScore[]> callback) { Active.LoadScores(leaderboardID, callback); }
		public static IAchievement CreateAchievement() { return Active.CreateAchievement(); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }

		/// <summary>
		/// Not part of Unity: it drops the platform, so the next read of Active builds a fresh
		/// Local with an unauthenticated user and no stored achievements or scores.
		/// </summary>
		internal static void Reset() { s_Active = null; }
	}
}
