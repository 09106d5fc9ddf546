/*
 * Keeps a matching set of networked game objects on every machine. MultiplayerInstantiate spawns a
 * listed prefab locally, gives it a new view ID and records it, then sends the prefab index, pose,
 * owner and ID to the other players. Each receiver rebuilds the object from its own prefab list
 * and sends an acknowledgement back to the owner, who then adds that player to the view's scope.
 * Destruction removes the record and sends the view ID. All of these RPCs go through this
 * component's own MultiplayerView, which Awake sets up on the singleton instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows you to instantiate and destroy network objects.
/// </summary>
[AddComponentMenu("Multiplayer/Multiplayer Object Manager")]
public class MultiplayerObjectManager : AutoSingletonBehaviour<MultiplayerObjectManager>
{
	#region private classes

	/// <summary>
	/// One record per networked object; viewID matches the object's MultiplayerView.viewID, and
	/// OnMultiplayerDestroy finds records by it because GameObject references mean nothing on
	/// another machine.
	/// </summary>
	private class SyncedInstance
	{
		public int				prefabIndex;
		public MultiplayerPlayer owner;
		
		public GameObject		instance;
		public int				viewID;
	}

	#endregion

	#region public constants

	/// <summary>
	/// This ID is reserved for multiplayer.
	/// </summary>
	public const int reservedId = 65535;

	#endregion

	#region public methods

	public GameObject MultiplayerInstantiate (GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			DebugUtils.LogError("Error: prefab is null");
			return null;
		}
		
		// First locate the index of the prefab
		int prefabIndex = MultiplayerPrefabList.instance.GetPrefabIndex(prefab);
		// Receivers can only rebuild an object from its index in their own prefab list, so a
		// prefab that is not listed (index -1) is refused before anything is created.
		if (prefabIndex < 0)
		{
			DebugUtils.LogError("Prefab " + prefab.name + " is not in the sync list!");
			return null;
		}
		
		// Next instantiate the game object the player has requested
		GameObject newObject = Instantiate(prefab, position, rotation) as GameObject;
		
		// Finally attempt to locate the multiplayer view of the given object
		MultiplayerView componentView = newObject.GetComponent<MultiplayerView>();
		if (componentView == null)
		{
			DebugUtils.LogError("Prefab " + prefab.name + " does not have a multiplayer view, cannot instantiate!");
			// The object already exists at this point, so it is destroyed to avoid leaving an
			// untracked copy in the scene.
			Destroy(newObject);
			return null;
		}
		
		// Assign a unique ID to the object
		int assignID = Multiplayer.AllocateViewID();

		// Update the multiplayer view's owner
		componentView.viewID = assignID;
		componentView.owner = Multiplayer.player;

		// The scope mask starts at zero; remote players are added one at a time through SetScope
		// in OnMultiplayerInstantiateAck when their acknowledgement arrives.
		componentView.scopeMask = 0;

		// Track the new game object with the ID
		SyncedInstance instance = new SyncedInstance();

		instance.instance = newObject;
		instance.prefabIndex = prefabIndex;
		instance.owner = Multiplayer.player;
		instance.viewID = assignID;
		
		_instantiatedObjects.Add(instance);
		
		// The message goes to the new object and its children, with the local player as owner,
		// before the RPC is sent to the others.
		newObject.BroadcastMessage("OnMultiplayerInstantiate", Multiplayer.player, SendMessageOptions.DontRequireReceiver);

		// Make sure other players instantiate the object
		_multiplayerView.RPC("OnMultiplayerInstantiate", RPCMode.Others, new object[]{ prefabIndex, position, rotation, componentView.owner, assignID });

		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": [Host] Created synced instance of " + instance.instance + " owned by " + instance.owner.playerIndex);
		
		return newObject;
	}
	
	/// <summary>
	/// Packet sent by the host to notify the recipient to create a new multiplayer object.
	/// </summary>
	[RPC]
	void OnMultiplayerInstantiate (int prefabIndex, Vector3 position, Quaternion rotation, MultiplayerPlayer owner, int viewID)
	{
		// Next instantiate the game object the player has requested
		GameObject prefab = MultiplayerPrefabList.instance.GetPrefabFromIndex(prefabIndex);
		// GetPrefabFromIndex returns null for an index outside the local list, for example index 5
		// when only 3 prefabs are listed.
		if (prefab != null)
		{
			if (owner == null)
			{
				DebugUtils.LogError("Cannont instantiate network object: owner is null!");
				return;
			}
			
			GameObject newObject = Instantiate(prefab, position, rotation) as GameObject;

			MultiplayerView newMultiplayerView = newObject.GetComponent<MultiplayerView>();

			// The sender's ID is used unchanged, so packets that Multiplayer.OnPacketReceived
			// routes through MultiplayerView.Find reach the same object on both machines.
			newMultiplayerView.viewID = viewID;
			newMultiplayerView.owner = owner;

			// Track the new game object with the ID
			SyncedInstance instance = new SyncedInstance();

			instance.instance = newObject;
			instance.prefabIndex = prefabIndex;
			instance.owner = owner;
			instance.viewID = viewID;

			_instantiatedObjects.Add(instance);

			// The acknowledgement goes only to the owner, whose OnMultiplayerInstantiateAck adds
			// this player to the view's scope.
			DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": [Client] Created synced instance of " + instance.instance + " owned by " + instance.owner.playerIndex);

			// Send an acknowledgement so that the player adds themself to the scope of the multiplayer view
			_multiplayerView.RPC("OnMultiplayerInstantiateAck", owner, Multiplayer.player, viewID);

			// Send a message
			newObject.BroadcastMessage("OnMultiplayerInstantiate", owner, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			DebugUtils.LogError("Could not instantiate network object with prefab index " + prefabIndex);
		}
	}

	/// <summary>
	/// Packet sent by the client to acknowledge they want to take receiving updates from a multiplayer object.
	/// </summary>
	[RPC]
	void OnMultiplayerInstantiateAck (MultiplayerPlayer player, int viewID)
	{
		if (player != null)
		{
			DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Acknowledgement of instantiation of " + viewID + " on player " + player.playerIndex);

			// If the view was destroyed before the acknowledgement arrived, Find returns null and
			// the acknowledgement is ignored.
			MultiplayerView findView = MultiplayerView.Find(viewID);
			if (findView != null)
			{
				findView.SetScope(player, true);
			}
		}
		else
		{
			DebugUtils.LogError("Acknowledgement for instantiation of " + viewID + " on null player?");
		}
	}

	/// <summary>
	/// Searches the records by reference. The object is destroyed even when no record matches, in
	/// which case only the error is logged. Pass notifyOthers false when every machine destroys its
	/// own copy anyway, as DestroyObjectsOwnedBy does during player leave and host migration.
	/// </summary>
	public void MultiplayerDestroy (GameObject gameObject, bool notifyOthers = true)
	{
		// Locate the network sync metadata
		SyncedInstance instance = null;
		foreach (SyncedInstance myInstance in _instantiatedObjects)
		{
			if (myInstance.instance == gameObject)
			{
				instance = myInstance;
				break;
			}
		}
		
		if (instance == null)
		{
			DebugUtils.LogError("Game object " + gameObject.name + " is not network synced");
		}
		else
		{
			DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": [Host] Destroying synced instance of " + instance.instance);
			
			_instantiatedObjects.Remove(instance);
			
			if (notifyOthers == true)
			{
				_multiplayerView.RPC("OnMultiplayerDestroy", RPCMode.Others, instance.viewID);
			}
		}
		
		Destroy(gameObject);
	}
	
	[RPC]
	void OnMultiplayerDestroy (int viewID)
	{
		// Locate the network sync metadata
		SyncedInstance instance = null;
		foreach (SyncedInstance myInstance in _instantiatedObjects)
		{
			if (myInstance.viewID == viewID)
			{
				instance = myInstance;
				break;
			}
		}
		
		if (instance == null)
		{
			DebugUtils.LogError("Game object " + viewID + " is not network synced");
		}
		else
		{
			DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": [Client] Destroying synced instance of " + instance.instance);
			
			// This is the receiving side, so it removes the record but sends nothing on to other
			// players.
			Destroy(instance.instance);
			_instantiatedObjects.Remove(instance);
		}
	}
	
	/// <summary>
	/// Multiplayer.OnPlayerJoined calls this on the host. It skips objects the new player owns and
	/// records whose object has been destroyed, which Unity's overloaded null comparison reports as
	/// null.
	/// </summary>
	public void SendSyncListToPlayer (MultiplayerPlayer newPlayer)
	{
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Sending sync list of " + _instantiatedObjects.Count + " objects to player " + newPlayer.playerIndex);

		foreach (SyncedInstance instance in _instantiatedObjects)
		{
			if (instance != null && instance.instance != null && instance.owner != newPlayer)
			{
				_multiplayerView.RPC("OnMultiplayerInstantiate", newPlayer, instance.prefabIndex, instance.instance.transform.position, instance.instance.transform.rotation, instance.owner, instance.viewID);
			}
		}
	}
	
	/// <summary>
	/// Matching objects are collected first because MultiplayerDestroy removes items from
	/// _instantiatedObjects, and changing a List during foreach throws InvalidOperationException.
	/// </summary>
	public void DestroyObjectsOwnedBy (MultiplayerPlayer player, bool notifyOthers = true)
	{
		List<GameObject> playerObjects = new List<GameObject>();
		foreach (SyncedInstance instance in _instantiatedObjects)
		{
			DebugUtils.Log("" + instance.instance + " is owned by " + instance.owner.playerIndex);
			if (instance.owner == player)
			{
				playerObjects.Add(instance.instance);
			}
		}
		
		DebugUtils.Log("Player " + player.playerIndex + " has " + playerObjects.Count + " owned objects to destroy");

		foreach (GameObject gameObject in playerObjects)
		{
			MultiplayerDestroy(gameObject, notifyOthers);
		}
	}

	/// <summary>
	/// Called from Multiplayer.OnDisconnected. The list is copied for the same reason as in
	/// DestroyObjectsOwnedBy, and the default notifyOthers of true still sends an RPC for each
	/// object.
	/// </summary>
	public void DestroyAllSyncedObjects ()
	{
		List<GameObject> gameObjects = new List<GameObject>();
		foreach (SyncedInstance instance in _instantiatedObjects)
		{
			gameObjects.Add(instance.instance);
		}
		
		// Destroy all the synced game objects
		foreach (GameObject gameObject in gameObjects)
		{
			MultiplayerDestroy(gameObject);
		}
	}

	#endregion

	#region event methods

	/// <summary>
	/// Reached through Multiplayer.SendMessageToAll. It takes the departed player out of the scope
	/// of every tracked view that still exists.
	/// </summary>
	void OnMultiplayerPlayerLeft (MultiplayerPlayer player)
	{
		foreach (SyncedInstance instance in _instantiatedObjects)
		{
			MultiplayerView findView = MultiplayerView.Find(instance.viewID);
			if (findView != null)
			{
				findView.SetScope(player, false);
			}
		}
	}

	#endregion

	#region debugging methods

	/// <summary>
	/// Sends an increasing count every half second of real time for as long as the player stays in
	/// Multiplayer.players.
	/// </summary>
	IEnumerator TestCounter (MultiplayerPlayer player)
	{
		int count = 0;
		
		while (Multiplayer.players.Contains(player) == true)
		{
			_multiplayerView.RPC("DebugCounter", player, count);
			yield return CoroutineUtils.WaitForRealSeconds(0.5f);
			count++;
		}
	}
	
	private int _lastDebugCount = -1;
	[RPC]
	void DebugCounter (int count)
	{
		// Each count must be the previous count plus one; if the last count was 4 and 6 arrives,
		// it logs that 5 was expected and carries on from 6.
		if (count != _lastDebugCount + 1)
		{
			DebugUtils.LogError("Debug network count received was: " + count + ", expected " + (_lastDebugCount + 1));
		}
		
		_lastDebugCount = count;
	}

#endregion

	#region public unity methods

	public override void Awake ()
	{
		base.Awake();

		if (this == instance)
		{
			_instantiatedObjects = new List<SyncedInstance>();

			// reservedId 65535 lies outside the 0 to 65533 range that AllocateViewID gets from
			// Random.Range(0, 65534), so spawned views never take this manager's ID.
			_multiplayerView = GetComponent<MultiplayerView>();
			if (_multiplayerView == null)
			{
				_multiplayerView = gameObject.AddComponent<MultiplayerView>();
			}

			// A very large 16-bit ID is reserved
			_multiplayerView.viewID = reservedId;
			_multiplayerView.observed = this;
		}
	}
	
	#endregion

	#region private variables

	/// <summary>
	/// Carries every instantiate, acknowledgement, destroy and debug RPC that this manager sends.
	/// </summary>
	private MultiplayerView _multiplayerView;
	/// <summary>
	/// Created in Awake only on the singleton instance; the methods above assume Awake has already
	/// run.
	/// </summary>
	private List<SyncedInstance> _instantiatedObjects;

	#endregion
}
