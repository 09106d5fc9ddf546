// Stand-in for the Unity engine: Application. Scenes are not written, so a loaded level holds only the objects
// that survived the load and whatever the host or a test builds in it.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, LinuxPlayer = 13,
		FlashPlayer = 15, WP8Player = 20, MetroPlayerX86 = 18, MetroPlayerX64 = 19, MetroPlayerARM = 20, BB10Player = 22,
		TizenPlayer = 23, PSP2 = 24, PS4 = 25, PSMPlayer = 26, XboxOne = 27
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		internal static string s_LoadedLevelName = "";
		internal static int s_LoadedLevel;
		static string s_DataPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback s_LogCallback;

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }

		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallback = handler; }

		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		public static int loadedLevel { get { return s_LoadedLevel; } }

		public static bool isLoadingLevel { get; internal set; }

		/// <summary>
		/// Unity counts the scenes in the build settings, but this stub derives the count from the
		/// loaded index: level 2 gives 3, and level 0 gives 1.
		/// </summary>
		public static int levelCount { get { return Math.Max(1, s_LoadedLevel + 1); } }

		public static bool isEditor { get { return false; } }

		public static bool isPlaying { get { return true; } }

		public static bool isWebPlayer { get { return false; } }

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static string unityVersion { get { return "4.6.0f1"; } }

		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string temporaryCachePath { get { return Path.GetTempPath(); } }

		/// <summary>The folder that PlayerPrefs and save files live in; the PERSISTENT_DATA_PATH environment
		/// variable points it elsewhere.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_DataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
					if (string.IsNullOrEmpty(path))
						path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
					Directory.CreateDirectory(path);
					s_DataPath = path;
				}
				return s_DataPath;
			}
		}

		internal static void ResetDataPath() { s_DataPath = null; }

		public static bool isQuitting { get; internal set; }

		/// <summary>
		/// Unity closes the player here, but this stub only sets isQuitting and logs, so the
		/// process keeps running.
		/// </summary>
		public static void Quit()
		{
			isQuitting = true;
			Debug.Log("Application.Quit");
		}

		public static void LoadLevel(string name)
		{
			EngineHost.QueueLevelLoad(name);
		}

		public static void LoadLevel(int index)
		{
			EngineHost.QueueLevelLoad(EngineHost.LevelName(index));
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return EngineHost.QueueLevelLoad(name);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return EngineHost.QueueLevelLoad(EngineHost.LevelName(index));
		}

		/// <summary>
		/// Unity opens the URL in the system browser; this stub only logs it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL " + url);
		}
	}
}
