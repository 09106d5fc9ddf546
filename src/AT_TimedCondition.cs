/*
 * Accumulates timeDelta on each Process call and becomes met once the total reaches m_targetTime.
 */
using UnityEngine;

[System.Serializable]
public class AT_TimedCondition : AT_TransitionCondition 
{
	public float m_targetTime;
	public float m_passedTime;
	
	public AT_TimedCondition()
	{
		m_conditionType = AT_TransitionCondition.ConditionType.kTimed;
	}
	
	public override void Process(float timeDelta)
	{
		// Once met, the next call restarts the count: with target 0.5 and delta 0.25 it is met
		// every second call.
		if(m_conditionMet)
		{
			m_passedTime = 0;
			m_conditionMet = false;
		}
		
		m_passedTime += timeDelta;
		if(m_passedTime >= m_targetTime)
		{
			m_conditionMet = true;
		}
	}
	
	public override void ResetCondition()
	{
		base.ResetCondition();
		m_passedTime = 0.0f;
	}
}
