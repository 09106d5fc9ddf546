/*
 * Measures real-time frame deltas that ignore Time.timeScale: each Update samples
 * realtimeSinceStartup, and deltaTime reports the difference, or zero while Paused is set.
 */
using UnityEngine;

public class NonStopTime : AutoSingletonBehaviour<NonStopTime>
{
	private bool	m_paused;
	private float	m_gameDeltaTime;
	private float	m_lastTimeSinceStartup;
	
	public static bool Paused
	{
		get { return instance.m_paused; }
		set { instance.m_paused = value; }
	}
		
	public static float time
	{
		get { return instance.m_lastTimeSinceStartup; }
	}

	public static float deltaTime
	{
		get
		{
			NonStopTime instance = NonStopTime.instance;
			return ( instance.m_paused ? 0.0f : instance.m_gameDeltaTime );
		}
	}
	
	private void Update()
	{
		// On the first Update the last sample is still 0, so that delta spans all the time since
		// startup.
		m_gameDeltaTime				= ( Time.realtimeSinceStartup - m_lastTimeSinceStartup );
		m_lastTimeSinceStartup		= Time.realtimeSinceStartup;
	}
}
