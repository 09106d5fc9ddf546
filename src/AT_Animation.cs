using UnityEngine;

/// <summary>
/// Plays one clip of the tree's legacy Animation. The tree advances the clip's time itself, so it
/// also sends the "animLoop_" request each time the clip reaches its end and fires the clip's
/// AnimationEventController events as their times pass.
/// </summary>
public class AT_Animation : AT_Node
{
	public string m_animationName = string.Empty;

	public float m_speed = 1.0f;

	/// <summary>
	/// A control variable that scales the speed, such as "runSpeed". Empty leaves the speed alone.
	/// </summary>
	public string m_speedVariable = string.Empty;

	/// <summary>
	/// A looping clip wraps at its end; any other clip holds its last frame.
	/// </summary>
	public bool m_loop = true;

	private float m_time = 0.0f;
	private bool m_endReached = false;
	private bool m_missingWarned = false;
	internal AnimationSyncData m_syncData = new AnimationSyncData();

	public AT_Animation()
	{
		NodeType = AT_NodeType.kAnimation;
		m_syncData.node = this;
	}

	internal override AT_Node Clone()
	{
		AT_Animation copy = (AT_Animation)base.Clone();
		copy.m_syncData = new AnimationSyncData();
		copy.m_syncData.node = copy;
		return copy;
	}

	internal void Restart()
	{
		m_time = 0.0f;
		m_endReached = false;
	}

	/// <summary>
	/// The clip's state in the tree's Animation, or null (with one warning) when it has no such
	/// clip.
	/// </summary>
	internal AnimationState GetAnimationState()
	{
		Animation animation = m_ParentTree.targetAnimation;
		AnimationState state = (animation != null) ? animation[m_animationName] : null;
		if (state == null && !m_missingWarned)
		{
			m_missingWarned = true;
			DebugUtils.LogWarning("AnimationTree: no animation named " + m_animationName);
		}
		m_syncData.m_state = state;
		m_syncData.node = this;
		return state;
	}

	/// <summary>
	/// Advances the clip by timeDelta and adds weight to its state for this frame.
	/// </summary>
	internal void Evaluate(float weight, float timeDelta)
	{
		AnimationState state = GetAnimationState();
		if (state == null || weight <= 0.0f)
		{
			return;
		}

		float speed = m_speed * m_syncData.m_normalisedSpeed;
		m_syncData.m_desiredSpeedFactor = string.IsNullOrEmpty(m_speedVariable) ? 1.0f : m_ParentTree.ControlVariables.GetValue(m_speedVariable);
		speed *= m_syncData.m_desiredSpeedFactor;

		float length = state.length;
		float from = m_time;
		float to = m_time + timeDelta * speed;

		if (length > 0.0f)
		{
			if (m_loop)
			{
				FireEvents(from, Mathf.Min(to, length));
				// A fast clip can pass its end more than once in one frame; each pass is a loop.
				while (to >= length)
				{
					to -= length;
					m_ParentTree.SendRequest("animLoop_" + m_animationName);
					FireEvents(0.0f, Mathf.Min(to, length));
				}
			}
			else
			{
				to = Mathf.Min(to, length);
				FireEvents(from, to);
				if (to >= length && !m_endReached)
				{
					m_endReached = true;
					m_ParentTree.SendRequest("animLoop_" + m_animationName);
				}
			}
		}
		m_time = to;

		m_ParentTree.AddAnimationWeight(state, weight, m_time);
	}

	/// <summary>
	/// Fires the events whose times lie in [from, to).
	/// </summary>
	private void FireEvents(float from, float to)
	{
		AnimationEventController controller = m_ParentTree.eventController;
		if (controller == null || to <= from)
		{
			return;
		}
		AnimationEventController.AddedAnimationEvent[] events = controller.GetEventsForClip(m_animationName);
		if (events == null)
		{
			return;
		}
		foreach (AnimationEventController.AddedAnimationEvent animationEvent in events)
		{
			if (animationEvent.eventTime >= from && animationEvent.eventTime < to)
			{
				animationEvent.FireEvent();
			}
		}
	}
}
