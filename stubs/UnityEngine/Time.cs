// Stand-in for the Unity engine: Time, advanced by EngineHost.Frame.
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static int captureFramerate { get; set; }

		static float s_LevelLoadTime;
		static float s_DeltaTime;
		static bool s_InFixedStep;
		internal static int fixedStepCount;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = Mathf.Max(0f, value); }
		}

		internal static void Advance(float unscaled)
		{
			frameCount++;
			unscaledDeltaTime = unscaled;
			unscaledTime += unscaled;
			realtimeSinceStartup += unscaled;
			s_DeltaTime = unscaled * s_TimeScale;
			time += s_DeltaTime;
		}

		/// <summary>Starts the next fixed step when a whole fixedDeltaTime of game time has passed since the last one;
		/// while in it, deltaTime reads fixedDeltaTime as in Unity's FixedUpdate. False ends the frame's fixed steps.</summary>
		internal static bool NextFixedStep()
		{
			s_InFixedStep = fixedTime + fixedDeltaTime <= time;
			if (s_InFixedStep)
			{
				fixedTime += fixedDeltaTime;
				fixedStepCount++;
			}
			return s_InFixedStep;
		}

		internal static void OnLevelLoaded()
		{
			s_LevelLoadTime = time;
		}

		internal static void Reset()
		{
			time = s_DeltaTime = fixedTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = s_LevelLoadTime = 0f;
			frameCount = fixedStepCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
