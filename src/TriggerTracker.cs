using UnityEngine;
using System.Collections.Generic;

// A useful class that runs on Trigger volumes to remember what objects are touching it.

public class TriggerTracker : MonoBehaviour
{
	public delegate void TriggerEvent(Collider c);

	// Multicast delegates
	public TriggerEvent onTriggerEnter;
	public TriggerEvent onTriggerExit;

	public List<Collider> touchingColliders;

	void Awake()
	{
		touchingColliders = new List<Collider>();
	}

	void OnTriggerEnter(Collider other)
	{
		// A collider is added on every enter, so two enters without an exit list it twice. Remove
		// drops only one entry.
		touchingColliders.Add(other);
		if (onTriggerEnter != null)
		{
			onTriggerEnter.Invoke(other);
		}
	}

	void OnTriggerExit(Collider other)
	{
		touchingColliders.Remove(other);
		if (onTriggerExit != null)
		{
			onTriggerExit.Invoke(other);
		}
	}

	void OnRestartLevel()
	{
		// Empties the list on an OnRestartLevel message without calling onTriggerExit for the
		// colliders it drops.
		touchingColliders.Clear();
	}
}
