using UnityEngine;

/// <summary>
/// One condition of an AT_StateTransition. The transition fires when all of its conditions are met
/// on the same call while its from state is current.
/// </summary>
[System.Serializable]
public class AT_TransitionCondition
{
	public enum ConditionType
	{
		kRequest = 0,
		kTimed = 1,
		kProbability = 2,
		kAnimationLoop = 3,
	}

	public ConditionType m_conditionType;

	/// <summary>
	/// Reset while the from state blends out, so a condition met there does not carry over to the
	/// state's next turn as current.
	/// </summary>
	public bool m_resetWhenFromStateNotCurrent = false;

	public bool debug = false;

	protected bool m_conditionMet = false;

	/// <summary>
	/// Called once per tree update while the from state is current. Kinds met by something sent
	/// from outside (requests, animation loops) are only read here, so the base leaves the state as
	/// it is.
	/// </summary>
	public virtual void Process(float timeDelta)
	{
		if (debug && m_conditionMet)
		{
			DebugUtils.Log("condition " + m_conditionType + " met");
		}
	}

	/// <summary>
	/// Called after every condition of the transition was processed. A met condition stays met
	/// until ResetCondition: the transition resets all of them when it completes.
	/// </summary>
	public virtual void PostProcess(float timeDelta)
	{
		if (debug)
		{
			DebugUtils.Log("condition " + m_conditionType + " after processing: " + m_conditionMet);
		}
	}

	public virtual void ResetCondition()
	{
		m_conditionMet = false;
	}

	public bool IsConditionMet()
	{
		return m_conditionMet;
	}

	internal AT_TransitionCondition Clone()
	{
		return (AT_TransitionCondition)MemberwiseClone();
	}
}
