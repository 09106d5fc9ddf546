using UnityEngine;

/// <summary>
/// A point of the level's AI node map: where it is, the nodes one step away (neighbours) and the
/// nodes in sight of it, all by index into the map.
/// </summary>
[System.Serializable]
public class AINode
{
	public int index;
	public Vector3 position;
	public int[] neighbours = new int[0];
	public int[] visibleNodes = new int[0];

	/// <summary>
	/// The actor that holds this node, or null. Cleared for every node by AINodeMap.ResetOccupants
	/// when the level restarts.
	/// </summary>
	public Actor occupant;

	[SerializeField]
	private bool _closed;

	[System.NonSerialized]
	internal AINodeMap map;

	/// <summary>
	/// A closed node (such as the one behind an unopened secret door) is left out of paths and
	/// combat positions. The paths plan again when it changes.
	/// </summary>
	public bool closed
	{
		get { return _closed; }
		set
		{
			if (value != _closed)
			{
				_closed = value;
				if (map != null)
				{
					map.layoutVersion++;
				}
			}
		}
	}
}
