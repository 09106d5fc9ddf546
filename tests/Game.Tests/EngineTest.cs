using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine and an empty save folder, as a new run of the game would.
/// </summary>
public abstract class EngineTest : IDisposable
{
	static readonly FieldInfo lanHostList = typeof(UnityLANMatchmaker).GetField("_foundHostData", BindingFlags.NonPublic | BindingFlags.Static);
	static readonly bool lanHostListAtStart = lanHostList.GetValue(null) != null;

	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
		typeof(BuildPrefs).GetField("_prefs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GameSession).GetProperty("isOuyaBuild").SetValue(null, false);
		MultiplayMenuController._askedToSignInYet = false;
		// The LAN host list as a new run holds it, before any matchmaker wakes.
		lanHostList.SetValue(null, lanHostListAtStart ? Activator.CreateInstance(lanHostList.FieldType) : null);
		EngineHost.Reset();
	}

	/// <summary>
	/// The shipped build settings are an OUYA build's. A test of a phone build's path plays one:
	/// its settings name another platform, and GameSession reads that on waking.
	/// </summary>
	protected static void PhoneBuild()
	{
		var prefs = (Hashtable)typeof(BuildPrefs).GetProperty("prefs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		prefs["platform"] = "Android";
		typeof(GameSession).GetProperty("isOuyaBuild").SetValue(null, false);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Frame();
		}
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
