using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The level's AI node map. Its nodes are its child objects and the CustomAINodes of the scene,
/// taken in on first use: nodes within link distance with nothing solid between them are
/// neighbours, and nodes within sight distance with a clear line see each other.
/// </summary>
public class AINodeMap : SingletonBehaviour<AINodeMap>
{
	// PlayerBot snaps back to the nearest node beyond 5 units and steps on within 1.5, so a longer
	// link could never be walked.
	[SerializeField] private float _linkDistance = 6.5f;
	[SerializeField] private float _sightDistance = 40f;

	private List<AINode> _nodes;
	private List<Transform> _nodeTransforms;

	/// <summary>
	/// Goes up each time a node opens or closes, so that paths know to plan again.
	/// </summary>
	internal int layoutVersion;

	internal int nodeCount
	{
		get
		{
			Build();
			return _nodes.Count;
		}
	}

	/// <summary>
	/// The nearest node to the position, closed or not; null when the map has no nodes.
	/// </summary>
	public AINode GetClosestNode(Vector3 position)
	{
		Build();
		AINode closest = null;
		float closestDistance = float.MaxValue;
		foreach (AINode node in _nodes)
		{
			float distance = (node.position - position).sqrMagnitude;
			if (distance < closestDistance)
			{
				closest = node;
				closestDistance = distance;
			}
		}
		return closest;
	}

	/// <summary>
	/// Null for an index outside the map.
	/// </summary>
	public AINode GetNode(int index)
	{
		Build();
		return (index >= 0 && index < _nodes.Count) ? _nodes[index] : null;
	}

	public bool CanSee(AINode from, AINode to)
	{
		if (from == null || to == null)
		{
			return false;
		}
		return from == to || System.Array.IndexOf(from.visibleNodes, to.index) >= 0;
	}

	public void ResetOccupants()
	{
		Build();
		foreach (AINode node in _nodes)
		{
			node.occupant = null;
		}
	}

	internal AINode GetNodeAt(Transform nodeTransform)
	{
		Build();
		int index = _nodeTransforms.IndexOf(nodeTransform);
		return (index >= 0) ? _nodes[index] : null;
	}

	private void Build()
	{
		if (_nodes != null)
		{
			return;
		}
		_nodes = new List<AINode>();
		_nodeTransforms = new List<Transform>();

		foreach (Transform child in transform)
		{
			AddNode(child);
		}
		foreach (CustomAINode customNode in FindObjectsOfType(typeof(CustomAINode)))
		{
			if (!_nodeTransforms.Contains(customNode.transform))
			{
				AddNode(customNode.transform);
			}
		}

		// Doors open, so only the world cuts links; a secret door closes its node instead.
		int blockingMask = LayerPresets.WorldMask;
		List<int> neighbours = new List<int>();
		List<int> visible = new List<int>();
		foreach (AINode node in _nodes)
		{
			neighbours.Clear();
			visible.Clear();
			foreach (AINode other in _nodes)
			{
				if (other == node)
				{
					continue;
				}
				float distance = Vector3.Distance(node.position, other.position);
				if (distance <= _sightDistance && !Physics.Linecast(node.position, other.position, blockingMask))
				{
					visible.Add(other.index);
					if (distance <= _linkDistance)
					{
						neighbours.Add(other.index);
					}
				}
			}
			node.neighbours = neighbours.ToArray();
			node.visibleNodes = visible.ToArray();
		}
	}

	private void AddNode(Transform nodeTransform)
	{
		AINode node = new AINode();
		node.index = _nodes.Count;
		node.position = nodeTransform.position;
		node.map = this;
		_nodes.Add(node);
		_nodeTransforms.Add(nodeTransform);
	}
}
