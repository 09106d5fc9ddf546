using UnityEngine;

/// <summary>
/// A span of time that starts when made, in game time or, when asked, real time that runs on
/// while the game is paused.
/// </summary>
public class Duration
{
	private readonly float _length;
	private readonly bool _realTime;
	private readonly float _startTime;

	public Duration(float length, bool realTime = false)
	{
		_length = length;
		_realTime = realTime;
		_startTime = now;
	}

	private float now
	{
		get { return _realTime ? Time.realtimeSinceStartup : Time.time; }
	}

	public bool isElapsed
	{
		get { return now - _startTime >= _length; }
	}

	/// <summary>
	/// From 0 when made to 1 once elapsed.
	/// </summary>
	public float proportionElapsed
	{
		get { return _length <= 0f ? 1f : Mathf.Clamp01((now - _startTime) / _length); }
	}
}
