using UnityEngine;

/// <summary>
/// A node of an AnimationTree: a state, a transition or an animation. The tree sets itself as the
/// parent of every node it holds when it wakes.
/// </summary>
public class AT_Node
{
	public AT_NodeType NodeType;

	/// <summary>
	/// Where this node sits on its parent state's blend variable (see AT_State.m_blendVariable).
	/// </summary>
	public float m_blendValue;

	protected AnimationTree m_ParentTree;

	internal virtual void SetParentTree(AnimationTree tree)
	{
		m_ParentTree = tree;
	}

	/// <summary>
	/// A copy of this node for one tree; the caller relinks what the copy refers to.
	/// </summary>
	internal virtual AT_Node Clone()
	{
		return (AT_Node)MemberwiseClone();
	}
}
