using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A state of the tree's state machine. It blends its children (animations, or states used as
/// blend containers) by a control variable, and it is blended with the other states by the
/// transitions between them.
/// </summary>
public class AT_State : AT_Node
{
	public List<AT_Node> m_children = new List<AT_Node>();

	/// <summary>
	/// The control variable that picks the children: each child sits at its m_blendValue and the
	/// two around the variable's value share the weight, like a one-dimensional blend tree. Empty
	/// gives every child an equal share.
	/// </summary>
	public string m_blendVariable = string.Empty;

	/// <summary>
	/// Keeps the blended looping clips in step by playing each at the weighted average length.
	/// </summary>
	public bool m_syncAnimations = false;

	private bool m_current = false;
	private float m_localBlendWeight = 0.0f;
	private float m_actualBlendWeight = 0.0f;

	public AT_State()
	{
		NodeType = AT_NodeType.kAnimationState;
	}

	/// <summary>
	/// The state the machine is in; transitions leaving it are evaluated.
	/// </summary>
	public bool Current
	{
		get { return m_current; }
	}

	/// <summary>
	/// True while the state takes part in the pose: current, or still blending out after a
	/// transition left it.
	/// </summary>
	public bool Transitioning
	{
		get { return m_current || m_actualBlendWeight > 0.0f; }
	}

	/// <summary>
	/// The weight within the state machine, set by the transitions into and out of the state.
	/// </summary>
	public float LocalBlendWeight
	{
		get { return m_localBlendWeight; }
	}

	/// <summary>
	/// The weight the state's animations play with: its local weight over the sum of the local
	/// weights of all states, so that the states' weights always add up to 1.
	/// </summary>
	public float ActualBlendWeight
	{
		get { return m_actualBlendWeight; }
	}

	public void SetLocalBlendWeight(float weight)
	{
		m_localBlendWeight = Mathf.Clamp01(weight);
	}

	internal void SetCurrent(bool current)
	{
		m_current = current;
	}

	internal void SetActualBlendWeight(float weight)
	{
		m_actualBlendWeight = weight;
	}

	internal override void SetParentTree(AnimationTree tree)
	{
		base.SetParentTree(tree);
		foreach (AT_Node child in m_children)
		{
			if (child != null)
			{
				child.SetParentTree(tree);
			}
		}
	}

	internal override AT_Node Clone()
	{
		AT_State copy = (AT_State)base.Clone();
		copy.m_children = m_children.ConvertAll(child => (child != null) ? child.Clone() : null);
		return copy;
	}

	/// <summary>
	/// Plays the state's animations again from their start.
	/// </summary>
	internal void Restart()
	{
		foreach (AT_Node child in m_children)
		{
			if (child is AT_Animation)
			{
				(child as AT_Animation).Restart();
			}
			else if (child is AT_State)
			{
				(child as AT_State).Restart();
			}
		}
	}

	internal void Evaluate(float weight, float timeDelta)
	{
		if (m_children.Count == 0)
		{
			return;
		}

		float[] weights = GetChildWeights();

		if (m_syncAnimations)
		{
			SyncAnimations(weights);
		}

		for (int i = 0; i < m_children.Count; i++)
		{
			if (m_children[i] is AT_Animation)
			{
				(m_children[i] as AT_Animation).Evaluate(weight * weights[i], timeDelta);
			}
			else if (m_children[i] is AT_State)
			{
				(m_children[i] as AT_State).Evaluate(weight * weights[i], timeDelta);
			}
		}
	}

	private float[] GetChildWeights()
	{
		float[] weights = new float[m_children.Count];
		if (string.IsNullOrEmpty(m_blendVariable))
		{
			for (int i = 0; i < weights.Length; i++)
			{
				weights[i] = 1.0f / weights.Length;
			}
			return weights;
		}

		// The nearest child at or below the value and the nearest above it share the weight by
		// distance; past either end the end child takes all of it.
		float value = m_ParentTree.ControlVariables.GetValue(m_blendVariable);
		int below = -1;
		int above = -1;
		for (int i = 0; i < m_children.Count; i++)
		{
			if (m_children[i] == null)
			{
				continue;
			}
			float position = m_children[i].m_blendValue;
			if (position <= value && (below < 0 || position > m_children[below].m_blendValue))
			{
				below = i;
			}
			if (position > value && (above < 0 || position < m_children[above].m_blendValue))
			{
				above = i;
			}
		}

		if (below < 0)
		{
			if (above >= 0)
			{
				weights[above] = 1.0f;
			}
		}
		else if (above < 0)
		{
			weights[below] = 1.0f;
		}
		else
		{
			float t = Mathf.InverseLerp(m_children[below].m_blendValue, m_children[above].m_blendValue, value);
			weights[below] = 1.0f - t;
			weights[above] = t;
		}
		return weights;
	}

	private void SyncAnimations(float[] weights)
	{
		float averageLength = 0.0f;
		float totalWeight = 0.0f;
		for (int i = 0; i < m_children.Count; i++)
		{
			AT_Animation animation = m_children[i] as AT_Animation;
			AnimationState state = (animation != null) ? animation.GetAnimationState() : null;
			if (state != null && weights[i] > 0.0f && state.length > 0.0f)
			{
				averageLength += state.length * weights[i];
				totalWeight += weights[i];
			}
		}

		for (int i = 0; i < m_children.Count; i++)
		{
			AT_Animation animation = m_children[i] as AT_Animation;
			if (animation != null)
			{
				AnimationState state = animation.m_syncData.m_state;
				// A clip twice the average length plays twice as fast, so all finish a loop together.
				animation.m_syncData.m_normalisedSpeed = (totalWeight > 0.0f && state != null && state.length > 0.0f) ? state.length / (averageLength / totalWeight) : 1.0f;
			}
		}
	}
}
