using UnityEngine;
using System;

/// <summary>
/// Static front end over a swappable backend. Every static member except backend reads through the
/// singleton instance, so calls before Awake has run on the instance fail.
/// </summary>
public class Multiplayer : SingletonBehaviour<Multiplayer>
{
	#region public enums

	public enum ConnectionState
	{
		Disconnected,
		Disconnecting,
		Connecting,
		Connected,
		MigratingHost
	}

	/// <summary>
	/// Network error types.
	/// </summary>
	public enum Error
	{
		/// <summary>
		/// No error occurred.
		/// </summary>
		NoError,

		/// <summary>
		/// Failed to connect to the network backend.
		/// </summary>
		FailedToConnect,
		
		/// <summary>
		/// Network connection to the network backend was lost.
		/// </summary>
		ConnectionLost,
		
		/// <summary>
		/// The network is unavailable.
		/// </summary>
		NetworkUnavailable,
		
		/// <summary>
		/// Failed to authenticate with the network backend.
		/// </summary>
		FailedToAuthenticate
	}

	#endregion

	#region public properties

	/// <summary>
	/// The backend used for multiplayer, can be swapped out at run time.
	/// </summary>
	public static IMultiplayerBackend backend = null;

	/// <summary>
	/// The connection state of the multiplayer component.
	/// This is an abstraction of the backend's connection state variable.
	/// </summary>
	public static ConnectionState connectionState { get { return backend != null ? backend.connectionState : ConnectionState.Disconnected; } }
	
	/// <summary>
	/// Connection state of the network component.
	/// </summary>
	public static bool isConnected { get { return connectionState == ConnectionState.Connected; } }

	/// <summary>
	/// Returns true if the current multiplayer player is the host.
	/// </summary>
	public static bool isHost { get { return backend != null ? backend.isHost : false; } }

	/// <summary>
	/// Only stored here. Nothing in this class reads it.
	/// </summary>
	public static bool allowHostMigration = false;

	#endregion

	#region public player properties

	/// <summary>
	/// Returns the list of all multiplayer players currently connected.
	/// </summary>
	public static System.Collections.Generic.List<MultiplayerPlayer> players { get { return instance._players; } }

	/// <summary>
	/// Returns the current multiplayer player on this machine.
	/// </summary>
	public static MultiplayerPlayer player { get { return instance._player; } }

#endregion

	#region public unity methods

	/// <summary>
	/// The local player always starts at index 0 and is the first entry in players, so the list is
	/// never empty even with no backend.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		// Duplicate singleton objects skip the setup, so only the instance owns the player list.
		if (this == instance)
		{
			// Initialize the player state
			_player = new MultiplayerPlayer();
			_player.playerIndex = 0;

			_players = new System.Collections.Generic.List<MultiplayerPlayer>();
			_players.Add(_player);
		}
	}

	public override void OnDestroy()
	{
		if (this == instance)
		{
			DebugUtils.Log("Multiplayer instance is being destroyed!");
		}
		
		base.OnDestroy();
	}

	#endregion

	#region public methods

	/// <summary>
	/// Handlers from the old backend are removed before the field is replaced, so an old backend
	/// can no longer raise events into this instance. Passing null detaches everything, and
	/// connectionState then reports Disconnected.
	/// </summary>
	public static void SwitchBackend (IMultiplayerBackend newBackend)
	{
		// Remove the events for the old backend
		if (backend != null)
		{
			backend.PacketReceivedEvent					-= instance.OnPacketReceived;
			backend.OnConnectedEvent					-= instance.OnConnected;
			backend.OnDisconnectedEvent					-= instance.OnDisconnected;
			backend.OnPlayerWaitingToJoinEvent			-= instance.OnPlayerWaitingToJoin;
			backend.OnPlayerJoinedEvent					-= instance.OnPlayerJoined;
			backend.OnPlayerLeftEvent					-= instance.OnPlayerLeft;
			backend.OnHostMigrationEvent				-= instance.OnHostMigration;
		}
		
		backend = newBackend;
		
		// Register the events that the backend will call when events happen
		if (newBackend != null)
		{
			backend.PacketReceivedEvent					+= instance.OnPacketReceived;
			backend.OnConnectedEvent					+= instance.OnConnected;
			backend.OnDisconnectedEvent					+= instance.OnDisconnected;
			backend.OnPlayerWaitingToJoinEvent			+= instance.OnPlayerWaitingToJoin;
			backend.OnPlayerJoinedEvent					+= instance.OnPlayerJoined;
			backend.OnPlayerLeftEvent					+= instance.OnPlayerLeft;
			backend.OnHostMigrationEvent				+= instance.OnHostMigration;
		}
	}
	
	public static void Disconnect()
	{
		if (backend != null)
		{
			backend.Disconnect();
		}
	}
	
	public static void RequestJoin ()
	{
		if (backend != null)
		{
			DebugUtils.Log("-- MULTIPLAYER: Requesting join");
			backend.RequestJoin();
		}
	}
	
	/// <summary>
	/// This is a linear search by playerIndex, not by list position. It returns the first match, or
	/// null when no player has that index.
	/// </summary>
	public static MultiplayerPlayer GetPlayerFromIndex (int playerIndex)
	{
		foreach (MultiplayerPlayer result in _instance._players)
		{
			if (result.playerIndex == playerIndex)
			{
				return result;
			}
		}
		
		return null;
	}
	
	public static MultiplayerPlayer hostPlayer { get { return backend != null ? backend.hostPlayer : null; } }
	
	/// <summary>
	/// An ID is free when no view is registered under it.
	/// </summary>
	private static bool IsViewIDAvailable (int id)
	{
		return MultiplayerView.Find(id) == null;
	}
	
	/// <summary>
	/// IDs are drawn at random from 0 to 65533, because Range excludes its upper bound with ints.
	/// That keeps them below the reserved 65535. Returns -1 after 65534 misses, which callers must
	/// check, since it is still a writable ID.
	/// </summary>
	public static int AllocateViewID ()
	{
		// Attempt to find a random free ID a limited number of times
		int numberOfAttempts = 65534;
		
		for (int i = 0; i < numberOfAttempts; i++)
		{
			// Random picks can repeat, so 65534 attempts do not guarantee every ID is tried.
			int randomID = UnityEngine.Random.Range(0, 65534);
			if (IsViewIDAvailable(randomID))
			{
				return randomID;
			}
		}

		DebugUtils.LogError("Could not make a unique view id!");
		return -1;
	}

#endregion

	#region event methods
	
	/// <summary>
	/// Every packet begins with a 32-bit view ID. The rest is handed to that view to decode.
	/// </summary>
	void OnPacketReceived(byte[] payload)
	{
		MultiplayerBuffer buffer = new MultiplayerBuffer(payload);
		
		// Check what type of packet was sent first
		int viewID = -1;
		buffer.Serialize(ref viewID);
		
		// Attempt to find a multiplayer view with the ID
		MultiplayerView findView = MultiplayerView.Find(viewID);
		if (findView != null)
		{
			findView.OnPacketReceived(buffer);
		}
		else if (isConnected == true)
		{
			// We want to know if we're getting too many packets that very quickly broadcast that there are missing multiplayer views
			// but only when we're connected, because otherwise the list is bound to be empty
			Debug.LogError("Multiplayer view not found. ID = " + viewID + " = " + ((uint)viewID));
			
			// Only read for the log. The next field after the ID is taken to be an RPC/sync flag.
			bool isRPC = false;
			buffer.Serialize(ref isRPC);
			Debug.LogError("Packet type: " + (isRPC == true ? "RPC" : "Sync") + " Payload size: " + payload.Length);
		}
	}
	
	void OnConnected()
	{
		// Reading the instance creates the manager if needed. It must exist before views are
		// reassigned and remote objects arrive.
		if (MultiplayerObjectManager.instance == null)
		{
			DebugUtils.LogError("Error creating object manager");
		}
		
		// Update the owner of all the scene multiplayer views which should be owned by the host
		foreach (MultiplayerView multiplayerView in FindObjectsOfType(typeof(MultiplayerView)))
		{
			// Every view in the scene gets the host as owner on connect, including views spawned
			// earlier.
			multiplayerView.owner = backend.hostPlayer;
		}
		
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Multiplayer is now connected");
		SendMessageToAll("OnMultiplayerConnected");
	}
	
	void OnDisconnected(Error error)
	{
		DebugUtils.Log("Multiplayer disconnected with error code: " + error);
		SendMessageToAll("OnMultiplayerDisconnected", error);
		
		// Synced objects are destroyed after listeners are told, so their handlers still see the
		// objects.
		MultiplayerObjectManager.instance.DestroyAllSyncedObjects();
	}
	
	void OnPlayerWaitingToJoin(MultiplayerPlayer player)
	{
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Player " + player.playerIndex + " is waiting to join");
		SendMessageToAll("OnMultiplayerPlayerWaitingToJoin", player);
	}
	
	void OnPlayerJoined(MultiplayerPlayer newPlayer)
	{
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Player " + newPlayer.playerIndex + " joined");
		
		// Now is a good time to instantiate all the objects controlled by the host
		if (isHost == true && newPlayer != player)
		{
			MultiplayerObjectManager.instance.SendSyncListToPlayer(newPlayer);
		}
		
		SendMessageToAll("OnMultiplayerPlayerJoined", newPlayer);
	}
	
	void OnPlayerLeft(MultiplayerPlayer player)
	{
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Player " + player.playerIndex + " left");
		// false: every machine gets its own leave event, so no destroy RPC is sent.
		MultiplayerObjectManager.instance.DestroyObjectsOwnedBy(player, false);
		
		SendMessageToAll("OnMultiplayerPlayerLeft", player);
	}
	
	void OnHostMigration (MultiplayerPlayer oldHost, MultiplayerPlayer newHost)
	{
		// The old host's objects are destroyed locally and its scene views are handed to the new
		// host. Listeners then see the migration before the matching leave message.
		DebugUtils.Log(DebugUtils.millisecondsPassedToday + ": Host changed from " + oldHost.name + " to " + newHost.name);
		MultiplayerObjectManager.instance.DestroyObjectsOwnedBy(oldHost, false);
		
		// Update the owner of all the scene multiplayer views which are owned by the old host
		foreach (MultiplayerView multiplayerView in FindObjectsOfType(typeof(MultiplayerView)))
		{
			if (multiplayerView.owner == oldHost)
			{
				multiplayerView.owner = newHost;
			}
		}
		
		SendMessageToAll("OnMultiplayerHostMigrated", newHost);
		SendMessageToAll("OnMultiplayerPlayerLeft", oldHost);
	}

	#endregion

	#region public instantiation methods

	public static GameObject NetworkInstantiate (GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return MultiplayerObjectManager.instance.MultiplayerInstantiate(prefab, position, rotation);
	}
	
	public static void NetworkDestroy (GameObject gameObject)
	{
		MultiplayerObjectManager.instance.MultiplayerDestroy(gameObject);
	}

#endregion

#region private methods

	/// <summary>
	/// Walks every GameObject in the scene through Unity's SendMessage, so this scales with scene
	/// size. The argument overload is used only when the argument is not null.
	/// </summary>
	private static void SendMessageToAll (string methodName, object argument = null)
	{
		foreach (object gameObjectObject in FindObjectsOfType(typeof(GameObject)))
		{
			GameObject gameObject = gameObjectObject as GameObject;
			if (argument == null)
			{
				gameObject.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				gameObject.SendMessage(methodName, argument, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

#endregion

#region private variables

	[NonSerialized]
	private System.Collections.Generic.List<MultiplayerPlayer>	_players;	// The list of players

	[NonSerialized]
	private MultiplayerPlayer									_player;	// The multiplayer player object representing the player on this machine

#endregion
}
