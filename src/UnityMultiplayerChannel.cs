using UnityEngine;

/// <summary>
/// One player's packet channel, on the prefab that UnityMultiplayerBackend network-instantiates
/// with the player's index as the group. Every peer gets a copy and registers it with its backend
/// under that index. Its NetworkView's state synchronisation tells a reliable channel
/// (ReliableDeltaCompressed) from an unreliable one (Unreliable).
/// </summary>
[RequireComponent(typeof(NetworkView))]
[AddComponentMenu("Multiplayer/Unity Multiplayer Channel")]
public class UnityMultiplayerChannel : MonoBehaviour
{
	#region public functions
	/// <summary>
	/// Sends the packet to the other peers; each keeps it only when its player's bit is set in
	/// targetPlayersMask.
	/// </summary>
	public void Send(int targetPlayersMask, byte[] packetData)
	{
		networkView.RPC("OnChannelPacket", RPCMode.Others, targetPlayersMask, packetData);
	}
	#endregion
	
	#region MonoBehaviour functions
	private void Awake()
	{
		// The connection outlives level loads, so its channels do too.
		DontDestroyOnLoad(gameObject);
	}
	
	private void Start()
	{
		_backend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		
		if(_backend != null)
		{
			_backend.RegisterChannel(this, networkView.group);
		}
		else
		{
			DebugUtils.LogError("Multiplayer channel found no UnityMultiplayerBackend");
		}
	}
	
	/// <summary>
	/// A finished connection's channels go; a new connection (or a migrated host) instantiates its
	/// own.
	/// </summary>
	private void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		Destroy(gameObject);
	}
	
	private void OnDestroy()
	{
		if(_backend != null)
		{
			_backend.UnregisterChannel(this);
		}
	}
	#endregion
	
	#region private functions
	[RPC]
	private void OnChannelPacket(int targetPlayersMask, byte[] payload, NetworkMessageInfo info)
	{
		if(_backend != null && (targetPlayersMask & (1 << Multiplayer.player.playerIndex)) != 0)
		{
			_backend.OnPacketReceived(info.sender, payload, networkView.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed);
		}
	}
	#endregion
	
	#region Private variable declarations
	private UnityMultiplayerBackend _backend;
	#endregion
}
