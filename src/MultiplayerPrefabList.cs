using UnityEngine;

/// <summary>
/// This script keeps track of all the multiplayer prefabs. The idea is that the host tells the
/// client which prefab to spawn and then the client has to look it up in their local copy of the
/// prefab list. To do this, we keep an array of prefabs with MultiplayerView scripts on
/// them which can be spawned at runtime. This array must be in the same order on each machine!
/// </summary>
public class MultiplayerPrefabList : ScriptableObjectSingleton<MultiplayerPrefabList>
{
	/// <summary>
	/// Order is the wire format. Index i must name the same prefab on every machine.
	/// </summary>
	public GameObject[] prefabs;

	/// <summary>
	/// Returns the given prefab index in the list, -1 if the prefab isn't in the list.
	/// </summary>
	public int GetPrefabIndex (GameObject prefab)
	{
		for (int i = 0; i < prefabs.Length; i++)
		{
			if (prefabs[i] == prefab)
			{
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Returns the prefab from the given index, null if the index is outside the list's bounds.
	/// </summary>
	public GameObject GetPrefabFromIndex (int index)
	{
		// Out-of-range indexes from the network return null instead of throwing.
		if (index >= 0 && index < prefabs.Length)
		{
			return prefabs[index];
		}
		
		return null;
	}
}
