using UnityEngine;
using System;

public static class DebugUtils
{
	public static bool enableLogging = true;

	/// <summary>
	/// Milliseconds since midnight, to order log lines from several devices.
	/// </summary>
	public static int millisecondsPassedToday
	{
		get { return (int)DateTime.Now.TimeOfDay.TotalMilliseconds; }
	}

	public static void Log(params object[] messages)
	{
		if (enableLogging)
		{
			Debug.Log(Join(messages));
		}
	}

	public static void LogWarning(params object[] messages)
	{
		if (enableLogging)
		{
			Debug.LogWarning(Join(messages));
		}
	}

	public static void LogError(params object[] messages)
	{
		Debug.LogError(Join(messages));
	}

	/// <summary>
	/// Marks a value as used, for fields that only some builds read.
	/// </summary>
	public static void SuppressWarning(object value)
	{
		GC.KeepAlive(value);
	}

	private static string Join(object[] messages)
	{
		return messages == null ? "Null" : string.Join(" ", Array.ConvertAll(messages, m => m == null ? "Null" : m.ToString()));
	}
}
