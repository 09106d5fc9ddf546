using UnityEngine;

/// <summary>
/// A node placed by hand in a level, such as the one behind a secret door. The AI node map takes
/// it in as a node of its own where it stands.
/// </summary>
public class CustomAINode : MonoBehaviour
{
	private AINode _aiNode;

	/// <summary>
	/// The map's node for this object, or null when the level has no node map.
	/// </summary>
	public AINode aiNode
	{
		get
		{
			if (_aiNode == null && AINodeMap.hasInstance)
			{
				_aiNode = AINodeMap.instance.GetNodeAt(transform);
			}
			return _aiNode;
		}
	}
}
