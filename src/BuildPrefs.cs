using System.Collections;
using UnityEngine;

/// <summary>
/// The settings a build is made with (platform, services, server addresses), read once from the
/// BuildPrefs asset in Resources. A key the build does not set gives the caller's default.
/// </summary>
public static class BuildPrefs
{
	private static Hashtable _prefs;

	private static Hashtable prefs
	{
		get
		{
			if (_prefs == null)
			{
				TextAsset asset = Resources.Load("BuildPrefs", typeof(TextAsset)) as TextAsset;
				if (asset == null)
				{
					DebugUtils.LogError("No BuildPrefs in Resources, every setting takes its default");
					_prefs = new Hashtable();
				}
				else
				{
					_prefs = JSON.ParseJSON(asset.text.Trim());
				}
			}
			return _prefs;
		}
	}

	public static bool HasKey(string key)
	{
		return prefs.ContainsKey(key);
	}

	public static string GetString(string key, string defaultValue)
	{
		string value = prefs[key] as string;
		// The parser keeps the layout around unquoted values.
		return value == null ? defaultValue : value.Trim();
	}

	public static bool GetBool(string key, bool defaultValue)
	{
		bool value;
		return bool.TryParse(GetString(key, null), out value) ? value : defaultValue;
	}

	public static int GetInt(string key, int defaultValue)
	{
		int value;
		return int.TryParse(GetString(key, null), out value) ? value : defaultValue;
	}
}
