using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps what happens to a level's objects undoable for a level restart: objects spawned through
/// it are removed again, and level objects it destroys are only hidden, so Reset brings them back.
/// </summary>
public class ObjectTracker : AutoSingletonBehaviour<ObjectTracker>
{
	private readonly List<GameObject> _spawned = new List<GameObject>();
	private readonly List<GameObject> _hidden = new List<GameObject>();

	public static GameObject TrackedInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObject spawned = (GameObject)Instantiate(prefab, position, rotation);
		instance._spawned.Add(spawned);
		return spawned;
	}

	/// <summary>
	/// A spawned object is destroyed; a level object is hidden until Reset.
	/// </summary>
	public static void TrackedDestroy(GameObject gameObject)
	{
		ObjectTracker tracker = instance;
		if (tracker._spawned.Remove(gameObject))
		{
			Destroy(gameObject);
			return;
		}
		if (!tracker._hidden.Contains(gameObject))
		{
			tracker._hidden.Add(gameObject);
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Undoes the level so far: spawned objects go, hidden ones come back.
	/// </summary>
	public static void Reset()
	{
		ObjectTracker tracker = instance;
		foreach (GameObject hidden in tracker._hidden)
		{
			if (hidden != null)
			{
				hidden.SetActive(true);
			}
		}
		tracker._hidden.Clear();
		Clear();
	}

	/// <summary>
	/// Ends tracking for a level that is over: spawned objects go, hidden ones are forgotten.
	/// </summary>
	public static void Clear()
	{
		ObjectTracker tracker = instance;
		foreach (GameObject spawned in tracker._spawned)
		{
			if (spawned != null)
			{
				Destroy(spawned);
			}
		}
		tracker._spawned.Clear();
		tracker._hidden.Clear();
	}
}
