using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The way to one node of the AI node map from anywhere on it: the distance along the map from
/// every node to the target, so that each node knows its next step. It plans again when a node
/// opens or closes.
/// </summary>
public class AINodePath
{
	private AINode _target;
	private bool _throughClosedNodes;
	private float[] _distances;
	private int _layoutVersion;

	/// <summary>
	/// throughClosedNodes plans through closed nodes as well, for a target that may itself lie
	/// behind one (the level entrance); otherwise closed nodes are walked around.
	/// </summary>
	public AINodePath(AINode target, bool throughClosedNodes)
	{
		_target = target;
		_throughClosedNodes = throughClosedNodes;
	}

	/// <summary>
	/// The neighbour that is the next step to the target: the open one nearest to it along the map,
	/// if nearer than current. The target itself at the target; current itself when no step brings
	/// it closer, so that a bot stays on its node; null when current is null.
	/// </summary>
	public AINode GetNextNode(AINode current)
	{
		if (current == null || !Plan())
		{
			return null;
		}
		if (current == _target)
		{
			return _target;
		}
		AINode best = current;
		float bestDistance = Distance(current);
		foreach (int index in current.neighbours)
		{
			AINode neighbour = AINodeMap.instance.GetNode(index);
			if (neighbour != null && Distance(neighbour) < bestDistance)
			{
				best = neighbour;
				bestDistance = Distance(neighbour);
			}
		}
		return best;
	}

	/// <summary>
	/// Of current and the nodes in sight of it, the one nearest to the target along the map: the
	/// farthest point of the way that can be seen from current. Null when none leads to the target.
	/// </summary>
	public AINode GetBestVisibleTargetNode(AINode current)
	{
		if (current == null || !Plan())
		{
			return null;
		}
		AINode best = (Distance(current) < float.MaxValue) ? current : null;
		float bestDistance = Distance(current);
		foreach (int index in current.visibleNodes)
		{
			AINode node = AINodeMap.instance.GetNode(index);
			if (node != null && Distance(node) < bestDistance)
			{
				best = node;
				bestDistance = Distance(node);
			}
		}
		return best;
	}

	private float Distance(AINode node)
	{
		return (node.index >= 0 && node.index < _distances.Length) ? _distances[node.index] : float.MaxValue;
	}

	/// <summary>
	/// Works out the distances from the target outwards (Dijkstra) when the map's nodes have opened
	/// or closed since the last time. False when there is no map.
	/// </summary>
	private bool Plan()
	{
		if (_target == null || !AINodeMap.hasInstance)
		{
			return false;
		}
		AINodeMap map = AINodeMap.instance;
		if (_distances != null && _layoutVersion == map.layoutVersion)
		{
			return true;
		}
		_layoutVersion = map.layoutVersion;

		int count = map.nodeCount;
		_distances = new float[count];
		bool[] done = new bool[count];
		for (int i = 0; i < count; i++)
		{
			_distances[i] = float.MaxValue;
		}
		if (_target.index < 0 || _target.index >= count)
		{
			return true;
		}
		_distances[_target.index] = 0f;

		while (true)
		{
			int nearest = -1;
			for (int i = 0; i < count; i++)
			{
				if (!done[i] && _distances[i] < float.MaxValue && (nearest < 0 || _distances[i] < _distances[nearest]))
				{
					nearest = i;
				}
			}
			if (nearest < 0)
			{
				break;
			}
			done[nearest] = true;

			// Closed nodes are never reached, so they keep no distance, and a bot standing on one
			// steps to any open neighbour that leads on.
			AINode node = map.GetNode(nearest);
			foreach (int index in node.neighbours)
			{
				AINode neighbour = map.GetNode(index);
				if (neighbour == null || (neighbour.closed && !_throughClosedNodes))
				{
					continue;
				}
				float distance = _distances[nearest] + Vector3.Distance(node.position, neighbour.position);
				if (distance < _distances[index])
				{
					_distances[index] = distance;
				}
			}
		}
		return true;
	}
}
