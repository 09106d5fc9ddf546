using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutine helpers. The ...Coroutine forms run on this singleton's object, so they carry on
/// after the object that started them has gone.
/// </summary>
public class CoroutineUtils : AutoSingletonBehaviour<CoroutineUtils>
{
	/// <summary>
	/// Yield this to wait in real time, which runs on while Time.timeScale is 0.
	/// </summary>
	public static Coroutine WaitForRealSeconds(float seconds)
	{
		return instance.StartCoroutine(RealSeconds(seconds));
	}

	public static IEnumerator AfterSeconds(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static IEnumerator OnNextFrame(Action action)
	{
		yield return null;
		action();
	}

	public static Coroutine AfterSecondsCoroutine(float seconds, Action action)
	{
		return instance.StartCoroutine(AfterSeconds(seconds, action));
	}

	public static Coroutine AfterRealSecondsCoroutine(float seconds, Action action)
	{
		return instance.StartCoroutine(AfterRealSeconds(seconds, action));
	}

	public static Coroutine OnNextFrameCoroutine(Action action)
	{
		return instance.StartCoroutine(OnNextFrame(action));
	}

	private static IEnumerator RealSeconds(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
	}

	private static IEnumerator AfterRealSeconds(float seconds, Action action)
	{
		yield return WaitForRealSeconds(seconds);
		action();
	}
}
