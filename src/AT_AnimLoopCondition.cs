/*
 * Request condition that is met when the request "animLoop_" plus the animation name arrives; the
 * setter keeps that request string in step with the name.
 */
using UnityEngine;

[System.Serializable]
public class AT_AnimLoopCondition : AT_RequestCondition
{
	public string animationName {
		get {
			return _animationName;
		}

		set {
			_animationName = value;
			m_request = "animLoop_" + value;
		}
	}
		
	[SerializeField]
	private string _animationName = string.Empty;
		
    public AT_AnimLoopCondition()
    {
		m_conditionType = AT_TransitionCondition.ConditionType.kAnimationLoop;
		
		// The setter alteres the m_request
		animationName = _animationName;
    }
}
