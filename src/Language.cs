using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's text by key, read from Resources/Languages/&lt;code&gt;, one "KEY=text" a line. The
/// text ships in English only.
/// </summary>
public static class Language
{
	private static Dictionary<string, string> _strings;

	/// <summary>
	/// The text for key; a key with no text comes back as itself, so the gap shows on screen.
	/// </summary>
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		if (_strings == null)
		{
			_strings = Load(LanguageCode.EN);
		}
		string text;
		if (_strings.TryGetValue(key, out text))
		{
			return text;
		}
		DebugUtils.LogWarning("No text for " + key);
		return key;
	}

	public static string[] GetLanguages()
	{
		return Enum.GetNames(typeof(LanguageCode));
	}

	public static LanguageCode GetLanguageEnum(string code)
	{
		return (LanguageCode)Enum.Parse(typeof(LanguageCode), code);
	}

	private static Dictionary<string, string> Load(LanguageCode language)
	{
		Dictionary<string, string> strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Languages/" + language, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			DebugUtils.LogError("No strings for language " + language);
			return strings;
		}
		foreach (string line in asset.text.Split('\n'))
		{
			int split = line.IndexOf('=');
			if (split > 0)
			{
				strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r');
			}
		}
		return strings;
	}
}
