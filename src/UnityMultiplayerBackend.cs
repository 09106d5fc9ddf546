/*
 * Runs multiplayer sessions on Unity's legacy networking. A host starts a server; each client that
 * connects is given a free player index and told about the existing peers through RPCs. The client
 * then network-instantiates a reliable and an unreliable channel object, which RegisterChannel
 * files per player. Once a client has both channels for every known player, it reports ready,
 * becomes Connected and raises its events; RequestJoin then moves a player from WaitingToJoin to
 * Connected on every peer. If the server drops, connected clients run host migration: the
 * remaining player with the lowest index starts a new server and the others reconnect to it, while
 * reliable sends are buffered. connectionState, the metadata list and Multiplayer.players are
 * shared by all callbacks, and DisconnectionCleanup resets them together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Every RPC in this class is sent and received through the required NetworkView.
/// </summary>
[RequireComponent(typeof(NetworkView))]
[AddComponentMenu("Multiplayer/Unity Multiplayer Backend")]
public class UnityMultiplayerBackend : MonoBehaviour, IMultiplayerBackend
{
	#region Members

	/// <summary>
	/// Applied to MasterServer in Start, and applied again before each host list request.
	/// </summary>
	public string masterServerAddress = "netgame.example";
	public int    masterServerPort    = 23466;
	/// <summary>
	/// The same type and name are used to register a hosted game and, for the type, to request host
	/// lists.
	/// </summary>
	public string matchmakerServerGameType = "GAME_TYPE";
	public string matchmakerServerGameName = "GAME_NAME";
	/// <summary>
	/// NAT facilitator endpoint, written to Network in Start and again in RequestHostList.
	/// </summary>
	public string facilitatorAddress  = "netgame.example";
	public int facilitatorPort = 50005;
	/// <summary>
	/// Counts the host itself, so InitializeServer gets playerLimit - 1 incoming connections; with
	/// 4 that is three clients.
	/// </summary>
	public int playerLimit = 4;
	/// <summary>
	/// Used when starting a server and when connecting by IP, including reconnecting to a migrated
	/// host.
	/// </summary>
	public int serverPort = 5001;
	/// <summary>
	/// These simulation values only take effect in debug builds, and only while
	/// debugSimulatedLatency is above zero; jitter is added to unreliable packets only.
	/// </summary>
	public float debugSimulatedLatency = 0.0f;
	public float debugSimulatedPacketLoss = 0.0f;
	public float debugSimulatedPacketJitter = 0.0f;
	public bool useLANMatchmaker  = false;
	/// <summary>
	/// Besides registration, this decides whether a new server waits for master server registration
	/// before reporting Connected, and whether migration reconnects by guid or by IP.
	/// </summary>
	public bool useMasterServer = false;
	
	/// <summary>
	/// Seconds a client may sit in Connecting before Update fails it; WaitForNetworkChannels keeps
	/// pushing the start time forward while it is still polling.
	/// </summary>
	private const float initialConnectionTimeout = 15.0f;

	/// <summary>
	/// Links a peer's NetworkPlayer to its MultiplayerPlayer. The guid and ip are stored separately
	/// so RPC data can overwrite them, and so a reconnecting peer can be matched and a new host
	/// reached after the old connection is gone.
	/// </summary>
	[System.Serializable]
	private class PlayerMetaData
	{
		public NetworkPlayer networkPlayer;
		public MultiplayerPlayer multiplayerPlayer;
		public string guid;
		public string ip;
		/// <summary>
		/// Set on every entry when this peer becomes the new host; OnPlayerConnected clears it as
		/// each peer comes back.
		/// </summary>
		public bool waitingForReconnect;

		/// <summary>
		/// Copies guid and ip from the NetworkPlayer at construction; OnPlayerAdded then overwrites
		/// them with the values sent in the RPC.
		/// </summary>
		public PlayerMetaData(NetworkPlayer networkPlayer, MultiplayerPlayer multiplayerPlayer)
		{
			this.networkPlayer = networkPlayer;
			this.multiplayerPlayer = multiplayerPlayer;
			this.guid = networkPlayer.guid;
			this.ip = networkPlayer.ipAddress;
			this.waitingForReconnect = false;
		}
	}
	
	// Debug variables
	private int _debugPacketsReceivedCounter = 0;
	/// <summary>
	/// Both counters hold payload bytes, not packet counts; OnGUI copies them into the _debugNum
	/// fields and zeroes them about once per second, so the copies read as bytes per second.
	/// </summary>
	private int _debugPacketsSentCounter = 0;
	private int _debugNumPacketsReceived = 0;
	private int _debugNumPacketsSent = 0;
	private float _debugPacketTrackTimer = 0;
	
	/// <summary>
	/// One entry per other peer this side knows about; the local player is handled through
	/// Network.player instead.
	/// </summary>
	private List<PlayerMetaData> _playerMetaData;
	/// <summary>
	/// RegisterChannel tells the two prefabs apart by their NetworkView state synchronization:
	/// ReliableDeltaCompressed goes to the reliable slot, Unreliable to the unreliable slot.
	/// </summary>
	[SerializeField] private UnityMultiplayerChannel _reliableChannelPrefab = null;
	[SerializeField] private UnityMultiplayerChannel _unreliableChannelPrefab = null;
	/// <summary>
	/// Keyed by player index, which is also the group passed to Network.Instantiate when a player's
	/// channels are created.
	/// </summary>
	private Dictionary<int, ChannelPair> _networkChannels;

	class ChannelPair
	{
		public UnityMultiplayerChannel reliable;
		public UnityMultiplayerChannel unreliable;
	}

	/// <summary>
	/// Copied from connectionState in LateUpdate so the inspector can show it, since the
	/// auto-property is not serialized.
	/// </summary>
	public Multiplayer.ConnectionState __debugConnectionState;

	private UnityMatchmaker _matchmaker;
	/// <summary>
	/// Real-time start of the current connection attempt, read by Update's timeout check.
	/// </summary>
	private float _initialConnectionAttemptTime;

	#endregion

	#region Events

	/// <summary>
	/// Raised with only the payload; the sender is not passed on.
	/// </summary>
	public event Action<byte[]> PacketReceivedEvent;
	public event Action OnConnectedEvent;
	public event Action<Multiplayer.Error> OnDisconnectedEvent;
	public event Action<MultiplayerPlayer> OnPlayerWaitingToJoinEvent;
	public event Action<MultiplayerPlayer> OnPlayerJoinedEvent;
	public event Action<MultiplayerPlayer> OnPlayerLeftEvent;
	/// <summary>
	/// Arguments are the old host and the new host, in that order.
	/// </summary>
	public event Action<MultiplayerPlayer, MultiplayerPlayer> OnHostMigrationEvent;

	#endregion

	#region Properties

	public Multiplayer.ConnectionState connectionState { get; private set; }
	/// <summary>
	/// The local player until a client connects; then it is cleared and taken from the first
	/// OnPlayerAdded, and during migration it is set to the reconnected host.
	/// </summary>
	public MultiplayerPlayer hostPlayer { get; private set; }
	
	/// <summary>
	/// A server that is still Connecting, for example while waiting on master server registration,
	/// does not count as host yet.
	/// </summary>
	public bool isHost
	{
		get { return connectionState == Multiplayer.ConnectionState.Connected && Network.isServer; }
	}

	#endregion

	#region MonoBehavior callbacks

	/// <summary>
	/// Only clients time out here; a server in Connecting is waiting on its own registration, not
	/// on a remote peer.
	/// </summary>
	private void Update()
	{
		// HACK - if we don't hear anything, fail the connection
		if (connectionState == Multiplayer.ConnectionState.Connecting && !Network.isServer)
		{
			// For example, an attempt started at 100 s real time fails at just past 115 s if the
			// state is still Connecting.
			if (Time.realtimeSinceStartup > _initialConnectionAttemptTime + initialConnectionTimeout)
			{
				DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
			}
		}
	}

	private void LateUpdate()
	{
		__debugConnectionState = connectionState;
	}

	/// <summary>
	/// Reuses an existing UnityMatchmaker on the object or adds one, and creates the send cache
	/// before Start runs.
	/// </summary>
	private void Awake()
	{
		_matchmaker = GetComponent<UnityMatchmaker>();

		if (_matchmaker == null)
		{
			_matchmaker = gameObject.AddComponent<UnityMatchmaker>();
		}

		_toSendCache = new List<PacketCache>();
	}

	/// <summary>
	/// Sets up the channel map, metadata list and endpoint configuration; the local player is its
	/// own host until it joins another.
	/// </summary>
	private void Start()
	{
		_networkChannels = new Dictionary<int, ChannelPair>();
		connectionState = Multiplayer.ConnectionState.Disconnected;
		_playerMetaData = new List<PlayerMetaData>();
        
        hostPlayer = Multiplayer.player;
        Multiplayer.player.name = System.Environment.MachineName;

		MasterServer.ipAddress = masterServerAddress;
		MasterServer.port = masterServerPort;

		// The address of the NAT facilitator.  This can be configured through the editor UI, but it can also be done here in code
		Network.natFacilitatorIP = facilitatorAddress;
		
		// The port of the NAT server.  This can be configured through the editor UI, but it can also be done here in code
		Network.natFacilitatorPort = facilitatorPort;

		Debug.Log("Testing NAT punchthrough...");
	}

	/// <summary>
	/// Runs Unity's connection tester once and logs a message describing the reported NAT status.
	/// </summary>
	void TestConnection()
	{
		// Start/Poll the connection test, report the results in a label and react to the results accordingly
		bool useNat = false;
		string testMessage = string.Empty;
		bool isTestResultConclusive = false;

		bool probingPublicIP = false;
		float timer = 0f;

		string connectionStateMessage = string.Empty;
		string possibleNatSupportMessage = string.Empty;
		
		ConnectionTesterStatus connectionTestResult = Network.TestConnection();
		switch (connectionTestResult)
		{
		case ConnectionTesterStatus.Error: // Problem determining NAT capabilities
			testMessage = "Problem determining NAT capabilities";
			isTestResultConclusive = true;
			break;
			
		case ConnectionTesterStatus.Undetermined: // Undetermined NAT capabilities
			testMessage = "Undetermined NAT capabilities";
			isTestResultConclusive = false;
			break;
			
		case ConnectionTesterStatus.PublicIPIsConnectable:
			testMessage = "Directly connectable public IP address.";
			useNat = false;
			isTestResultConclusive = true;
			break;

		case ConnectionTesterStatus.PublicIPPortBlocked:
			testMessage = "Non-connectable public IP address (port " + serverPort + " blocked), running a server is impossible.";
			useNat = false;
			if (!probingPublicIP)
			{
				// A blocked public port triggers the NAT variant of the test instead.
				connectionTestResult = Network.TestConnectionNAT();
				probingPublicIP = true;
				connectionStateMessage = "Testing if blocked public IP can be circumvented";
				timer = Time.time + 10;
			}
			else if (Time.time > timer)
			{
				probingPublicIP = false; 		// reset
				useNat = true;
				isTestResultConclusive = true;
			}
			break;
			
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			testMessage = "Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
			break;
			
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers. Running a server is ill advised as not everyone can connect.";
			useNat = true;
			isTestResultConclusive = true;
			break;
			
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers. Running a server is ill advised as not everyone can connect.";
			useNat = true;
			isTestResultConclusive = true;
			break;
			
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			testMessage = "NAT punchthrough capable. Can connect to all servers and receive connections from all clients. Enabling NAT punchthrough functionality.";
			useNat = true;
			isTestResultConclusive = true;
			break;
			
		default:
			testMessage = "Error in test routine, got " + connectionTestResult;
			break;
		}
		
		// Only a conclusive result selects the NAT advice text.
		if (isTestResultConclusive)
		{
			if (useNat)
			{
				possibleNatSupportMessage = "When starting a server the NAT punchthrough feature should be enabled (useNat parameter)";
			}
			else
			{
				possibleNatSupportMessage = "NAT punchthrough not needed";
			}

			connectionStateMessage = "Done testing";
		}

		Debug.Log(testMessage);
	}

	#endregion

	#region IMultiplayerBackend implementation

	/// <summary>
	/// Bit n of targetPlayersMask selects the player with index n, so 0b0101 targets players 0 and
	/// 2; a zero mask sends nothing.
	/// </summary>
	public void Send(int targetPlayersMask, byte[] packetData, bool reliable)
	{
		if (targetPlayersMask == 0)
		{
			return;
		}

		// While migrating, reliable packets are queued for FlushPacketCache and unreliable ones
		// are dropped.
		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			if (reliable)
			{
				PacketCache cache = new PacketCache();
				cache.targetPlayersMask = targetPlayersMask;
				cache.packetData = packetData;
				_toSendCache.Add(cache);
			}
			return;
		}

		// Nothing is sent until the local player's own channel pair has been registered.
		if (!_networkChannels.ContainsKey(Multiplayer.player.playerIndex))
		{
			return;
		}

		ChannelPair channel = _networkChannels[Multiplayer.player.playerIndex];

		// Reliable data goes to all other peers as an RPC carrying the mask; each receiver filters
		// by its own bit in OnReliablePacket.
		if (reliable)
		{
			if (Debug.isDebugBuild && debugSimulatedLatency > 0.0f)
			{
				StartCoroutine(LaggedReliablePacketRoutine(targetPlayersMask, packetData));
			}
			else
			{
				DebugUtils.Log("Sending reliable RPC packet: " + targetPlayersMask);
				Debug.Log(packetData);
				networkView.RPC("OnReliablePacket", RPCMode.Others, targetPlayersMask, packetData);
			}
		}
		else
		{
			// Unreliable data goes through the local player's own unreliable channel object, if it
			// has registered one.
			if (channel.unreliable != null)
			{
				channel.unreliable.Send(targetPlayersMask, packetData);
			}
		}

		// Counts the bytes even when the send is delayed or no unreliable channel exists.
		_debugPacketsSentCounter += packetData.Length;
	}

	/// <summary>
	/// Delays a reliable RPC by the simulated latency. Every reliable packet gets the same delay,
	/// so they keep their relative order.
	/// </summary>
	private IEnumerator LaggedReliablePacketRoutine(int targetPlayersMask, byte[] packetData)
	{
		yield return CoroutineUtils.WaitForRealSeconds(debugSimulatedLatency);
		networkView.RPC("OnReliablePacket", RPCMode.Others, targetPlayersMask, packetData);
	}

	/// <summary>
	/// Setting Disconnecting first lets OnDisconnectedFromServer report NoError instead of
	/// ConnectionLost.
	/// </summary>
	public void Disconnect()
	{
		if (_matchmaker.isSearching)
		{
			_matchmaker.Cancel();
		}

		connectionState = Multiplayer.ConnectionState.Disconnecting;
		Network.Disconnect();

		// If the state already reached Disconnected during Network.Disconnect, cleanup is skipped;
		// otherwise it is done here with NoError.
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DisconnectionCleanup(Multiplayer.Error.NoError);
		}
	}

	/// <summary>
	/// Only valid while the local player is WaitingToJoin. The server applies the join directly; a
	/// client asks the server, which applies it and relays it to everyone.
	/// </summary>
	public void RequestJoin()
	{
		if (Multiplayer.player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin)
		{
			if (Network.isServer)
			{
				OnPlayerJoined(Multiplayer.player.playerIndex);
			}
			else
			{
				networkView.RPC("OnPlayerJoined", RPCMode.Server, Multiplayer.player.playerIndex);
			}
		}
		else
		{
			DebugUtils.LogError("Requested to join but not waiting to join, current state is " + Multiplayer.player.state);
		}
	}

	/// <summary>
	/// On the server this applies the join and then relays it to all others; clients apply the
	/// relayed call without relaying it again. The requesting client receives that relay too, which
	/// is how its own state becomes Connected.
	/// </summary>
	[RPC]
	private void OnPlayerJoined(int playerIndex)
	{
		MultiplayerPlayer joinedPlayer = Multiplayer.GetPlayerFromIndex(playerIndex);

		if (joinedPlayer == null)
		{
			DebugUtils.LogError("OnPlayerJoined() error: " + playerIndex + " has no multiplayer player object");
		}
		else if (joinedPlayer.state != MultiplayerPlayer.ConnectionState.Connected)
		{
			joinedPlayer.state = MultiplayerPlayer.ConnectionState.Connected;

			if (OnPlayerJoinedEvent != null)
			{
				OnPlayerJoinedEvent(joinedPlayer);
			}

			if (Network.isServer)
			{
				networkView.RPC("OnPlayerJoined", RPCMode.Others, playerIndex);
			}
		}
		else
		{
			DebugUtils.LogError("OnPlayerJoined() error: " + playerIndex + " player is already connected state");
		}
	}

	/// <summary>
	/// The first channel seen for a player creates its pair. A channel whose synchronization is
	/// neither of the two handled modes leaves an empty pair for that player.
	/// </summary>
	public void RegisterChannel(UnityMultiplayerChannel channel, int playerIndex)
	{
		if (!_networkChannels.ContainsKey(playerIndex))
		{
			_networkChannels[playerIndex] = new ChannelPair();
		}

		if (channel.networkView.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed)
		{
			_networkChannels[playerIndex].reliable = channel;
		}
		else if (channel.networkView.stateSynchronization == NetworkStateSynchronization.Unreliable)
		{
			_networkChannels[playerIndex].unreliable = channel;
		}
	}

	/// <summary>
	/// Finds the first player whose pair holds this channel and clears that slot. When both slots
	/// are empty the pair is removed, so the player counts as missing channels again. If no pair
	/// holds the channel, channelIndex stays -1 and nothing is touched.
	/// </summary>
	public void UnregisterChannel(UnityMultiplayerChannel channel)
	{
		int channelIndex = -1;

		foreach (int playerIndex in _networkChannels.Keys)
		{
			if (_networkChannels[playerIndex].reliable == channel || _networkChannels[playerIndex].unreliable == channel)
			{
				channelIndex = playerIndex;
				break;
			}
		}

		if (_networkChannels.ContainsKey(channelIndex))
		{
			if (_networkChannels[channelIndex].reliable == channel)
			{
				_networkChannels[channelIndex].reliable = null;
			}

			if (_networkChannels[channelIndex].unreliable == channel)
			{
				_networkChannels[channelIndex].unreliable = null;
			}

			if (_networkChannels[channelIndex].reliable == null && _networkChannels[channelIndex].unreliable == null)
			{
				_networkChannels.Remove(channelIndex);
			}
		}
	}

	/// <summary>
	/// Since the RPC goes to Others, a sender never receives its own packet. For local index 2 the
	/// test bit is 1 &lt;&lt; 2 = 4, so mask 5 (players 0 and 2) is accepted and mask 3 is ignored.
	/// </summary>
	[RPC]
	private void OnReliablePacket(int playerMask, byte[] payload, NetworkMessageInfo info)
	{
		DebugUtils.Log("Received RPC reliable packet: " + playerMask);
		if ((playerMask & (1 << Multiplayer.player.playerIndex)) != 0)
		{
			OnPacketReceived(info.sender, payload, true);
		}
	}
	
	/// <summary>
	/// Counts the bytes on arrival, then raises PacketReceivedEvent either at once or after a
	/// simulated delay.
	/// </summary>
	public void OnPacketReceived(NetworkPlayer fromPlayer, byte[] payload, bool reliable)
	{
		_debugPacketsReceivedCounter += payload.Length;

		if (Debug.isDebugBuild && debugSimulatedLatency > 0.0f)
		{
			// Reliable packets wait exactly the latency; unreliable ones wait the latency plus a
			// random jitter, so they can be reordered. With 0.1 s latency and 0.05 s jitter, an
			// unreliable packet waits between 0.1 and 0.15 s.
			float simulatedLatency = reliable ? debugSimulatedLatency : UnityEngine.Random.Range(0.0f, debugSimulatedPacketJitter) + debugSimulatedLatency;

			StartCoroutine(CoroutineUtils.AfterSeconds(
				simulatedLatency,
				() =>
				{
					if (PacketReceivedEvent != null)
					{
						PacketReceivedEvent(payload);
					}
				}
			));
		}
		else
		{
			if (PacketReceivedEvent != null)
			{
				PacketReceivedEvent(payload);
			}
		}
	}

	/// <summary>
	/// Sent by the server to a newly connected client. Receiving it while migrating means the new
	/// host treated this peer as a stranger and allocated a fresh index, so the client gives up
	/// with ConnectionLost.
	/// </summary>
	[RPC]
	private void OnPlayerAllocated(int index)
	{
		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			Network.Disconnect();
			DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
		}
		else
		{
			// Otherwise the client adopts the index, creates its two channels in that index's
			// group, and waits for every player's channels.
			Multiplayer.player.playerIndex = index;
			SortPlayers();
			
			Network.Instantiate(_reliableChannelPrefab, Vector3.zero, Quaternion.identity, index);
			Network.Instantiate(_unreliableChannelPrefab, Vector3.zero, Quaternion.identity, index);
			
			StartCoroutine(WaitForNetworkChannels());
		}
	}

	/// <summary>
	/// Builds the record for another peer from the fields in the RPC. While a client is still
	/// Connecting, the first record it receives is the server's own, because OnPlayerConnected
	/// sends that one first, so it becomes hostPlayer.
	/// </summary>
	[RPC]
	private void OnPlayerAdded(NetworkPlayer networkPlayer, string playerName, int index, string guid, string ipAddress, int playerState)
	{
		MultiplayerPlayer player = new MultiplayerPlayer();
		player.name = playerName;
		player.playerIndex = index;
		player.state = (MultiplayerPlayer.ConnectionState)playerState;

		PlayerMetaData metaData = new PlayerMetaData(networkPlayer, player);
		metaData.guid = guid;
		metaData.ip = ipAddress;
		
		_playerMetaData.Add(metaData);
		Multiplayer.players.Add(player);
		SortPlayers();
		
		if (connectionState == Multiplayer.ConnectionState.Connecting && hostPlayer == null)
		{
			hostPlayer = player;
		}
		
		// Events are raised only once Connected; while still Connecting, WaitForNetworkChannels
		// announces the whole list at once.
		if (connectionState == Multiplayer.ConnectionState.Connected)
		{
			if (OnPlayerJoinedEvent != null && player.state == MultiplayerPlayer.ConnectionState.Connected)
			{
				OnPlayerJoinedEvent(player);
			}
			
			if (OnPlayerWaitingToJoinEvent != null && player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin)
			{
				OnPlayerWaitingToJoinEvent(player);
			}
		}
	}
	
	/// <summary>
	/// If the index is the local player's, this peer itself was dropped and tears down. Otherwise
	/// the peer's buffered RPCs and records are removed; when the index is unknown, the removals
	/// find nothing and no event is raised.
	/// </summary>
	[RPC]
	private void OnPlayerLeft(int playerIndex)
	{
		MultiplayerPlayer player = Multiplayer.GetPlayerFromIndex(playerIndex);

		if (player == Multiplayer.player)
		{
			DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
		}
		else
		{
			PlayerMetaData metaData = GetPlayerMetaData(player);
					
			if (metaData != null)
			{
				Network.RemoveRPCs(metaData.networkPlayer);
			}
			
			_playerMetaData.Remove(metaData);
			Multiplayer.players.Remove(player);
			
			if (OnPlayerLeftEvent != null && player != null && connectionState == Multiplayer.ConnectionState.Connected)
			{
				OnPlayerLeftEvent(player);
			}
		}
	}
	
	/// <summary>
	/// Server side. A client sends this once its channels have loaded, and it expects the entry
	/// OnPlayerConnected created for that connection. The player becomes WaitingToJoin and is
	/// announced to every other known peer.
	/// </summary>
	[RPC]
	private void OnPlayerChannelsReady(NetworkPlayer networkPlayer, string playerName, string guid, string ipAddress)
	{
		PlayerMetaData metaData = GetPlayerMetaData(networkPlayer);
	
		metaData.guid = guid;
		metaData.ip = ipAddress;

		MultiplayerPlayer multiplayerPlayer = metaData.multiplayerPlayer;
		multiplayerPlayer.name = playerName;
		multiplayerPlayer.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;
		
		// The server itself has no metadata entry, so it learns of the player only through the
		// event below.
		foreach (PlayerMetaData otherMetaData in _playerMetaData)
		{
			if (otherMetaData.networkPlayer != networkPlayer)
			{
				networkView.RPC("OnPlayerAdded", otherMetaData.networkPlayer, networkPlayer, multiplayerPlayer.name, multiplayerPlayer.playerIndex, guid, ipAddress, (int)multiplayerPlayer.state);
			}
		}

		if (OnPlayerWaitingToJoinEvent != null)
		{
			OnPlayerWaitingToJoinEvent(multiplayerPlayer);
		}
	}
	
	/// <summary>
	/// The new host sends this after the reconnected peers are settled; leaving MigratingHost ends
	/// the client's wait loop in MigrateHostRoutine.
	/// </summary>
	[RPC]
	private void OnHostMigrationComplete()
	{
		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			connectionState = Multiplayer.ConnectionState.Connected;
		}
	}
	
	/// <summary>
	/// While migrating, refreshes the guid, ip and NetworkPlayer stored for each index so later
	/// lookups point at the connections to the new host.
	/// </summary>
	[RPC]
	private void OnPlayerReconnected(int playerIndex, string guid, string ip, NetworkPlayer networkPlayer)
	{
		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			PlayerMetaData metaData = GetPlayerMetaData(playerIndex);
		
			if (metaData != null)
			{
				metaData.guid = guid;
				metaData.ip = ip;
				metaData.networkPlayer = networkPlayer;
			}
		}
	}

	#endregion

	#region Connections

	/// <summary>
	/// Polls every frame for up to 10 real seconds while Connecting, subtracting the real time each
	/// frame took. It succeeds once every player in Multiplayer.players, the local one included,
	/// has both a reliable and an unreliable channel registered.
	/// </summary>
	private IEnumerator WaitForNetworkChannels()
	{
		float timeout = 10.0f;

		while (timeout > 0.0f && connectionState == Multiplayer.ConnectionState.Connecting)
		{
			// HACK - if we don't hear anything, fail the connection
			_initialConnectionAttemptTime = Time.realtimeSinceStartup;

			float realtime = Time.realtimeSinceStartup;
			yield return null;
			timeout -= Time.realtimeSinceStartup - realtime;

			bool allChannelsLoaded = true;

			foreach (MultiplayerPlayer player in Multiplayer.players)
			{
				if (_networkChannels.ContainsKey(player.playerIndex))
				{
					if (_networkChannels[player.playerIndex].unreliable == null || _networkChannels[player.playerIndex].reliable == null)
					{
						allChannelsLoaded = false;
						break;
					}
				}
				else
				{
					allChannelsLoaded = false;
					break;
				}
			}

			if (allChannelsLoaded)
			{
				// Order matters here: the server is told first, then OnConnectedEvent fires, then
				// each existing player is announced by its state, and the local player's waiting
				// event comes last.
				networkView.RPC("OnPlayerChannelsReady", RPCMode.Server, Network.player, Multiplayer.player.name, Network.player.guid, Network.player.ipAddress);
				connectionState = Multiplayer.ConnectionState.Connected;
				Multiplayer.player.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;

				if (OnConnectedEvent != null)
				{
					OnConnectedEvent();
				}

				// Add existing players from server
				foreach (MultiplayerPlayer player in Multiplayer.players)
				{
					if (player != Multiplayer.player)
					{
						if (OnPlayerJoinedEvent != null && player.state == MultiplayerPlayer.ConnectionState.Connected)
						{
							OnPlayerJoinedEvent(player);
						}
						
						if (OnPlayerWaitingToJoinEvent != null && player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin)
						{
							OnPlayerWaitingToJoinEvent(player);
						}
					}
				}

				if (OnPlayerWaitingToJoinEvent != null)
				{
					OnPlayerWaitingToJoinEvent(Multiplayer.player);
				}

				yield break;
			}
		}

		// Reached on timeout or when the state left Connecting; the cleanup does nothing if the
		// state is already Disconnected.
		DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
		Network.Disconnect();
	}

	/// <summary>
	/// Completes server startup: called from OnServerInitialized when no master server is used, or
	/// when master server registration succeeds.
	/// </summary>
	private void SetupEventsForServer()
	{
		connectionState = Multiplayer.ConnectionState.Connected;
		
		if (OnConnectedEvent != null)
		{
			OnConnectedEvent();
		}
		if (OnPlayerWaitingToJoinEvent != null)
		{
			OnPlayerWaitingToJoinEvent(Multiplayer.player);
		}
	}

	/// <summary>
	/// Unity calls this once Network.InitializeServer succeeds. A fresh server takes index 0 and
	/// waits to join; a migrating host keeps its index and its MigratingHost state for
	/// MigrateHostRoutine. Both recreate the local channel pair.
	/// </summary>
	private void OnServerInitialized()
	{
		// If we are the server, we never have to wait to load channels
        hostPlayer = Multiplayer.player;
        
		if (connectionState != Multiplayer.ConnectionState.MigratingHost)
		{
			Multiplayer.player.playerIndex = 0;
			Multiplayer.player.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;

			if (!useMasterServer)
			{
				SetupEventsForServer();
			}
		}
		
		Network.Instantiate(_reliableChannelPrefab, Vector3.zero, Quaternion.identity, Multiplayer.player.playerIndex);
		Network.Instantiate(_unreliableChannelPrefab, Vector3.zero, Quaternion.identity, Multiplayer.player.playerIndex);
	}

	/// <summary>
	/// On a fresh connection, hostPlayer is cleared so OnPlayerAdded can set it and the timeout
	/// clock restarts. During migration the client instead recreates its channels on the new host
	/// under its existing index.
	/// </summary>
	private void OnConnectedToServer()
	{
		DebugUtils.Log("OnConnectedToServer()");

		if (connectionState != Multiplayer.ConnectionState.MigratingHost)
		{
			hostPlayer = null;
			connectionState = Multiplayer.ConnectionState.Connecting;
			_initialConnectionAttemptTime = Time.realtimeSinceStartup;
		}
		else
		{
			Network.Instantiate(_reliableChannelPrefab, Vector3.zero, Quaternion.identity, Multiplayer.player.playerIndex);
			Network.Instantiate(_unreliableChannelPrefab, Vector3.zero, Quaternion.identity, Multiplayer.player.playerIndex);
		}
	}

	/// <summary>
	/// Set by OnFailedToConnect during migration; the reconnect loop reads it to decide whether to
	/// call Network.Connect again.
	/// </summary>
	private bool _hostMigrationConnectionFailed;

	/// <summary>
	/// Failures during migration are left to the retry loop; outside it, a real error on an active
	/// attempt ends the connection with FailedToConnect.
	/// </summary>
	private void OnFailedToConnect(NetworkConnectionError connectionError)
	{
		DebugUtils.LogError("Failed to connect: " + connectionError);

		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			_hostMigrationConnectionFailed = true;
		}

		if (connectionState != Multiplayer.ConnectionState.Disconnected && connectionState != Multiplayer.ConnectionState.MigratingHost &&
		    connectionError != NetworkConnectionError.NoError &&
		    connectionError != NetworkConnectionError.AlreadyConnectedToServer)
		{
			DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
		}
	}

	/// <summary>
	/// Server side. During migration, returning peers are recognised by guid and their entry is
	/// refreshed, and unknown peers are closed. Otherwise the newcomer is told about the host and
	/// every known peer, and is then given an index.
	/// </summary>
	private void OnPlayerConnected(NetworkPlayer networkPlayer)
	{
		DebugUtils.Log("OnPlayerConnected() - " + networkPlayer.ipAddress + " - " + networkPlayer.guid);

		if (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			PlayerMetaData playerMetaData = GetPlayerMetaData(networkPlayer);
			
			if (playerMetaData != null)
			{
				playerMetaData.waitingForReconnect = false;
				playerMetaData.networkPlayer = networkPlayer;
			}
			else
			{
				Network.CloseConnection(networkPlayer, true);
			}
		}
		else
		{
			// Add us to the other players first, these are guranteed to exist
			networkView.RPC("OnPlayerAdded", networkPlayer, Network.player, Multiplayer.player.name, Multiplayer.player.playerIndex, Network.player.guid, Network.player.ipAddress, (int)Multiplayer.player.state);

			// Add existing players
			foreach (PlayerMetaData player in _playerMetaData)
			{
				networkView.RPC("OnPlayerAdded", networkPlayer, player.networkPlayer, player.multiplayerPlayer.name, player.multiplayerPlayer.playerIndex, player.guid, player.ip, (int)player.multiplayerPlayer.state);
			}

			// Assign a new player ID
			for (int playerIndex = 0; playerIndex < 32; playerIndex++)
			{
				bool valid = true;

				// Check to see if this index is already taken by a pending join
				foreach (MultiplayerPlayer player in Multiplayer.players)
				{
					if (player.playerIndex == playerIndex)
					{
						valid = false;
					}
				}

				if (valid)
				{
					MultiplayerPlayer newPlayer = new MultiplayerPlayer();
					newPlayer.state = MultiplayerPlayer.ConnectionState.Connecting;
					newPlayer.playerIndex = playerIndex;
					Multiplayer.players.Add(newPlayer);
					SortPlayers();
					
					networkView.RPC("OnPlayerAllocated", networkPlayer, playerIndex);
					
					PlayerMetaData newMetaData = new PlayerMetaData(networkPlayer, newPlayer);
					_playerMetaData.Add(newMetaData);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Server side. A known peer is removed and each remaining peer is told by RPC, then its
	/// network objects and buffered RPCs are cleared whether or not it was known.
	/// </summary>
	private void OnPlayerDisconnected(NetworkPlayer player)
	{
		DebugUtils.Log("OnPlayerDisconnected() - " + player.ipAddress + " - " + player.guid);
		MultiplayerPlayer disconnectedPlayer = GetMultiplayerPlayer(player.guid);

		if (disconnectedPlayer != null)
		{
			_playerMetaData.Remove(GetPlayerMetaData(player));
			Multiplayer.players.Remove(disconnectedPlayer);
			
			foreach (PlayerMetaData metaData in _playerMetaData)
			{
				networkView.RPC("OnPlayerLeft", metaData.networkPlayer, disconnectedPlayer.playerIndex);
			}
			
			if (OnPlayerLeftEvent != null)
			{
				OnPlayerLeftEvent(disconnectedPlayer);
			}
		}

		// Cleanup anything the player had instantiated
		Network.DestroyPlayerObjects(player);

		// Cleanup RPCs from the player
		Network.RemoveRPCs(player);
	}

	/// <summary>
	/// A fully joined client with migration allowed starts migrating instead of disconnecting.
	/// While already migrating, disconnects are left to the routine. Otherwise the loss is reported
	/// as NoError only if Disconnect started it.
	/// </summary>
	private void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		if (Multiplayer.allowHostMigration && !Network.isServer && connectionState == Multiplayer.ConnectionState.Connected && Multiplayer.player.isConnected)
		{
			StartCoroutine(MigrateHostRoutine());
		}
		else
		{
			if (connectionState != Multiplayer.ConnectionState.MigratingHost)
			{
				if (info == NetworkDisconnection.Disconnected)
				{
					if (connectionState == Multiplayer.ConnectionState.Disconnecting)
					{
						DisconnectionCleanup(Multiplayer.Error.NoError);
					}
					else
					{
						DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
					}
				}
				else
				{
					DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
				}
			}
		}
	}

	/// <summary>
	/// Repeated calls do nothing, because the first one sets Disconnected. The players list is
	/// reset to just the local player, now Disconnected.
	/// </summary>
	private void DisconnectionCleanup(Multiplayer.Error error)
	{
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DebugUtils.Log("MULTIPLAYER: Disconnected from game, cleaning up!");

			connectionState = Multiplayer.ConnectionState.Disconnected;

			if (Network.isServer || Network.isClient)
			{
				Network.Disconnect();
			}
			
			Multiplayer.players.Clear();
			Multiplayer.players.Add(Multiplayer.player);
			Multiplayer.player.state = MultiplayerPlayer.ConnectionState.Disconnected;
			_playerMetaData.Clear();
			_toSendCache.Clear();

			if (error == Multiplayer.Error.NetworkUnavailable)
			{
				_matchmaker.Cancel();
			}

			// HACK - as it turns out, OnConnectedToServer() can be called AFTER OnDisconnectedFromServer() due to OS
			// level connection caching. We don't want to send back the callbacks in here if we are actually still connecting
			if (OnDisconnectedEvent != null && !_matchmaker.isSearching)
			{
				OnDisconnectedEvent(error);
			}
		}
	}

	#region Host migration

	/// <summary>
	/// Drops the old host, then picks the remaining player with the lowest index as the new host,
	/// which may be the local player. It retries every half second, moving to the next candidate
	/// whenever the current one cannot be reached.
	/// </summary>
	private IEnumerator MigrateHostRoutine()
	{
		DebugUtils.Log("Starting host migration routine");

		connectionState = Multiplayer.ConnectionState.MigratingHost;
		MultiplayerPlayer oldHost = hostPlayer;
		
		Multiplayer.players.Remove(oldHost);
		_playerMetaData.Remove(GetPlayerMetaData(oldHost));
		SortPlayers();
		MultiplayerPlayer newHost = Multiplayer.players[0];
		
		while (connectionState == Multiplayer.ConnectionState.MigratingHost)
		{
			yield return CoroutineUtils.WaitForRealSeconds(0.5f);

			if (newHost == Multiplayer.player)
			{
				DebugUtils.Log("Attempting to host match");

				// We need to be the master, spin up a server and pull in all the remote players
				NetworkConnectionError errorCode = Network.InitializeServer(playerLimit - 1, serverPort, useMasterServer && !Network.HavePublicAddress());
				
				if (errorCode == NetworkConnectionError.NoError)
				{
					List<MultiplayerPlayer> playersToDrop = new List<MultiplayerPlayer>();

					if (useMasterServer)
					{
						MasterServer.RegisterHost(matchmakerServerGameType, matchmakerServerGameName);
					}

					if (useLANMatchmaker)
					{
						UnityLANMatchmaker.RegisterHost(matchmakerServerGameType, matchmakerServerGameName, "");
					}
					
					// Reconnecting peers clear their waitingForReconnect flag in
					// OnPlayerConnected; after 10 real seconds, peers still waiting are dropped.
					float serverInitTime = Time.realtimeSinceStartup;
					
					foreach (PlayerMetaData metaData in _playerMetaData)
					{
						metaData.waitingForReconnect = true;
					}
					
					while (connectionState == Multiplayer.ConnectionState.MigratingHost)
					{
						// Check and see if everyone has reconnected
						bool allPlayersReconnected = true;
						
						foreach (PlayerMetaData metaData in _playerMetaData)
						{
							if (metaData.waitingForReconnect)
							{
								allPlayersReconnected = false;
							}
						}
						
						if (allPlayersReconnected)
						{
							connectionState = Multiplayer.ConnectionState.Connected;
						}
						else if (Time.realtimeSinceStartup > serverInitTime + 10.0f)
						{
							foreach (PlayerMetaData metaData in _playerMetaData)
							{
								if (metaData.waitingForReconnect)
								{
									playersToDrop.Add(metaData.multiplayerPlayer);
								}
							}
							
							connectionState = Multiplayer.ConnectionState.Connected;
						}
						
						// Once settled, clients receive the new index-to-connection mapping before
						// OnHostMigrationComplete, dropped players are announced, and queued
						// reliable packets are flushed.
						if (connectionState == Multiplayer.ConnectionState.Connected)
						{
							// Send all the player->network relationships to the clients
							foreach (PlayerMetaData metaData in _playerMetaData)
							{
								networkView.RPC("OnPlayerReconnected", RPCMode.Others, metaData.multiplayerPlayer.playerIndex, metaData.guid, metaData.ip, metaData.networkPlayer);
							}

							if (OnHostMigrationEvent != null)
							{
								OnHostMigrationEvent(oldHost, newHost);
							}

							networkView.RPC("OnHostMigrationComplete", RPCMode.Others);
							
							// Drop the players we didn't reconnect
							foreach (MultiplayerPlayer player in playersToDrop)
							{
								PlayerMetaData metaData = GetPlayerMetaData(player);
								
								if (metaData != null)
								{
									_playerMetaData.Remove(metaData);
									networkView.RPC("OnPlayerLeft", RPCMode.Others, metaData.multiplayerPlayer.playerIndex);
								}
								
								Multiplayer.players.Remove(player);
								
								if (OnPlayerLeftEvent != null)
								{
									OnPlayerLeftEvent(player);
								}
							}

							FlushPacketCache();
						}
						
						yield return null;
					}
					
					DebugUtils.Log("I am now host");
					yield break;
				}
				else
				{
					DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
					yield break;
				}
			}
			else
			{
				// Client side: reconnects to the candidate by guid when using the master server,
				// otherwise by ip and serverPort.
				PlayerMetaData metaData = GetPlayerMetaData(newHost);

				NetworkConnectionError errorCode = NetworkConnectionError.ConnectionFailed;
				int numConnectionAttempts = 40;

				// Wait to the server has fully closed. It trys to check for master server
				// connections before killing it which can take a couple frames
				yield return CoroutineUtils.WaitForRealSeconds(0.25f);
				// Starting with the flag set makes the first pass attempt a connection; after
				// that, only a reported failure triggers another attempt. 40 passes of 0.25 s give
				// about 10 s.
				_hostMigrationConnectionFailed = true;

				while (Network.peerType != NetworkPeerType.Client && numConnectionAttempts > 0)
				{
					if (_hostMigrationConnectionFailed)
					{
						// Try the connection again
						_hostMigrationConnectionFailed = false;

						if (useMasterServer)
						{
							DebugUtils.Log("Attempting connection to new host: " + metaData.guid);
							errorCode = Network.Connect(metaData.guid);
						}
						else
						{
							DebugUtils.Log("Attempting connection to new host: " + metaData.ip);
							errorCode = Network.Connect(metaData.ip, serverPort);
						}

						DebugUtils.Log("Connection error: " + errorCode);
					}

					numConnectionAttempts--;
					yield return CoroutineUtils.WaitForRealSeconds(0.25f);
				}

				// The candidate is treated as gone: it is removed and announced as left, and the
				// next lowest index becomes the candidate for the outer loop.
				if (errorCode != NetworkConnectionError.NoError || !Network.isClient)
				{
					// We couldn't connect to the host, so they are probably dead - drop them
					Network.Disconnect();

					Multiplayer.players.Remove(newHost);
					_playerMetaData.Remove(GetPlayerMetaData(newHost));
					SortPlayers();
					
					if (OnPlayerLeftEvent != null)
					{
						OnPlayerLeftEvent(newHost);
					}
					
					newHost = Multiplayer.players[0];
				}
				else
				{
					// Connected to the new host; the client then waits up to 10 s for
					// OnHostMigrationComplete to move the state out of MigratingHost.
					float connectionTime = Time.realtimeSinceStartup;
					hostPlayer = newHost;

					while (connectionState == Multiplayer.ConnectionState.MigratingHost)
					{
						// Timeout the connection attempt
						if (Time.realtimeSinceStartup > connectionTime + 10.0f)
						{
							Network.Disconnect();
							DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
							yield break;
						}
						
						yield return null;
					}

					if (OnHostMigrationEvent != null)
					{
						OnHostMigrationEvent(oldHost, newHost);
					}

					FlushPacketCache();
				}
			} // End new host logic

			yield return null;
		} // End migratingHost while
	}

	#endregion

	#region Utilities

	/// <summary>
	/// Matches by guid rather than by NetworkPlayer, so a peer still matches after reconnecting
	/// with a new connection.
	/// </summary>
	private PlayerMetaData GetPlayerMetaData(NetworkPlayer player)
	{
		foreach (PlayerMetaData metaData in _playerMetaData)
		{
			if (metaData.guid == player.guid)
			{
				return metaData;
			}
		}

		return null;
	}

	/// <summary>
	/// Matches by object reference; returns null for the local player, which has no entry.
	/// </summary>
	private PlayerMetaData GetPlayerMetaData(MultiplayerPlayer player)
	{
		foreach (PlayerMetaData metaData in _playerMetaData)
		{
			if (metaData.multiplayerPlayer == player)
			{
				return metaData;
			}
		}
		
		return null;
	}
	
	private PlayerMetaData GetPlayerMetaData(int playerIndex)
	{
		foreach (PlayerMetaData metaData in _playerMetaData)
		{
			if (metaData.multiplayerPlayer.playerIndex == playerIndex)
			{
				return metaData;
			}
		}
		
		return null;
	}

	/// <summary>
	/// The local guid maps to the local player; other guids are looked up in the metadata list, and
	/// unknown guids give null.
	/// </summary>
	public MultiplayerPlayer GetMultiplayerPlayer(string guid)
	{
		if (guid == Network.player.guid)
		{
			return Multiplayer.player;
		}

		foreach (PlayerMetaData metaData in _playerMetaData)
		{
			if (metaData.guid == guid)
			{
				return metaData.multiplayerPlayer;
			}
		}

		return null;
	}

	#endregion

	/// <summary>
	/// Keeps players in ascending index order, so players[0] is the lowest index; migration relies
	/// on this to choose the next host.
	/// </summary>
	private void SortPlayers()
	{
		Multiplayer.players.Sort(
			(x, y) =>
			{
				return x.playerIndex.CompareTo(y.playerIndex);
			}
		);
	}

	/// <summary>
	/// Debug-build overlay listing the connection state, traffic rates and players, shown in the
	/// top-right 200-pixel column.
	/// </summary>
	private void OnGUI()
	{
		if (Debug.isDebugBuild)
		{
			if (connectionState != Multiplayer.ConnectionState.Disconnected)
			{
				// Rolls the byte counters about once per second; for example, 3000 bytes sent in
				// the last window show as "Sent: 3000 bytes/second".
				if ((Time.realtimeSinceStartup - _debugPacketTrackTimer) > 1.0f)
				{
					_debugNumPacketsSent = _debugPacketsSentCounter;
					_debugNumPacketsReceived = _debugPacketsReceivedCounter;
					_debugPacketsReceivedCounter = 0;
					_debugPacketsSentCounter = 0;
					_debugPacketTrackTimer = Time.realtimeSinceStartup;
				}

				GUILayout.BeginArea(new Rect(Screen.width - 200, 0, 200, 1000));
				GUILayout.Label(Network.peerType.ToString());
				GUILayout.Label(connectionState.ToString());
				GUILayout.Label("Sent: " + _debugNumPacketsSent + " bytes/second");
				GUILayout.Label("Recv: " + _debugNumPacketsReceived + " bytes/second");

				foreach (MultiplayerPlayer player in Multiplayer.players)
				{
					string playerText = player.playerIndex + " : " + player.name + " = " + player.state.ToString();

					PlayerMetaData metaData = GetPlayerMetaData(player);

					if (metaData != null)
					{
						playerText = playerText + "(" + metaData.guid + ")";
						playerText = playerText + "{" + Network.GetLastPing(metaData.networkPlayer) + "ms|" + Network.GetAveragePing(metaData.networkPlayer) + "ms}";
					}

					if (player == hostPlayer)
					{
						playerText = playerText + "[HOST]";
					}

					if (player == Multiplayer.player)
					{
						playerText = playerText + "(" + Network.player.guid + ")[ME]";
					}

					GUILayout.Label(playerText);
				}
				
				GUILayout.EndArea();
			}
		}
	}
	
	/// <summary>
	/// Opens the server with playerLimit - 1 connections; NAT is requested only with the master
	/// server and when this machine lacks a public address. It registers with the master server
	/// and/or the LAN matchmaker. Without the master server, OnServerInitialized reports Connected;
	/// with it, registration success does.
	/// </summary>
	public void StartServer()
	{
		// If someone already started a match 
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DebugUtils.LogError("Already in a match");
		}
		
		connectionState = Multiplayer.ConnectionState.Connecting;
		NetworkConnectionError errorCode = Network.InitializeServer(playerLimit - 1, serverPort, useMasterServer && !Network.HavePublicAddress());

		if (errorCode != NetworkConnectionError.NoError)
		{
			DebugUtils.LogError(errorCode);
			DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
		}
		else
		{
			if (useMasterServer)
			{
				Debug.LogError(matchmakerServerGameType + " - " + matchmakerServerGameName);
				MasterServer.RegisterHost(matchmakerServerGameType, matchmakerServerGameName);
			}

			if (useLANMatchmaker)
			{
				UnityLANMatchmaker.RegisterHost(matchmakerServerGameType, matchmakerServerGameName, "");
			}
		}
	}
	
	/// <summary>
	/// Results arrive asynchronously and are read with PollHostList.
	/// </summary>
	public void RequestHostList()
	{
		if (useMasterServer)
		{
			 MasterServer.ClearHostList();

             // HACK for this pre-release build
             MasterServer.ipAddress = string.Empty;
             MasterServer.ipAddress = masterServerAddress;
             MasterServer.port = masterServerPort;
             Network.natFacilitatorIP = facilitatorAddress;
             Network.natFacilitatorPort = facilitatorPort;

            MasterServer.RequestHostList(matchmakerServerGameType);
		}

		if (useLANMatchmaker)
		{
			UnityLANMatchmaker.RequestHostList(matchmakerServerGameType);
		}
	}
	
	/// <summary>
	/// The master server list takes precedence; with neither source enabled, an empty array is
	/// returned.
	/// </summary>
	public HostData[] PollHostList()
	{
		if (useMasterServer)
		{
			return MasterServer.PollHostList();
		}
		else if (useLANMatchmaker)
		{
			return UnityLANMatchmaker.PollHostList();
		}
		
		return new HostData[0];
	}

	/// <summary>
	/// Connects directly by IP on serverPort. An immediate error ends the attempt; otherwise
	/// OnConnectedToServer or the Update timeout decides the outcome.
	/// </summary>
	public void Connect(string ipAddress)
	{
		// If someone already started a match 
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DebugUtils.LogError("Already in a match");
		}
		
		connectionState = Multiplayer.ConnectionState.Connecting;
		_initialConnectionAttemptTime = Time.realtimeSinceStartup;
		NetworkConnectionError errorCode = Network.Connect(ipAddress, serverPort);

		if (errorCode != NetworkConnectionError.NoError)
		{
			DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
		}
	}
	
	/// <summary>
	/// LAN entries are reached through their first listed address and port; other entries go
	/// through the HostData overload of Network.Connect.
	/// </summary>
	public void Connect(HostData data)
	{
		// If someone already started a match 
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DebugUtils.LogError("Already in a match");
		}
		
		connectionState = Multiplayer.ConnectionState.Connecting;
		_initialConnectionAttemptTime = Time.realtimeSinceStartup;

		NetworkConnectionError errorCode;
		
		if (useLANMatchmaker)
		{
			errorCode = Network.Connect(data.ip[0], data.port);
		}
		else
		{
			errorCode = Network.Connect(data);
		}

		if (errorCode != NetworkConnectionError.NoError)
		{
			DisconnectionCleanup(Multiplayer.Error.FailedToConnect);
		}
	}

	/// <summary>
	/// Matchmaking is delegated to the UnityMatchmaker component found or added in Awake.
	/// </summary>
	public void FindMatch()
	{
		// If someone already started a match 
		if (connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DebugUtils.LogError("Already in a match");
		}

		_matchmaker.FindMatch();
	}

	public void CancelFindMatch()
	{
		_matchmaker.Cancel();
	}

	/// <summary>
	/// Wall-clock time of the last pause.
	/// </summary>
	private DateTime _pauseTime;

	/// <summary>
	/// On iOS and Android, a pause longer than 10 s ends any active session with ConnectionLost;
	/// for example, resuming after 12 s tears down, and after 8 s keeps going.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			_pauseTime = DateTime.Now;
		}
		else
		{
			// HACK - on iOS at least, if we are paused long enough, our connection is probably lost and timed out
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				if (connectionState != Multiplayer.ConnectionState.Disconnected)
				{
					if ((DateTime.Now - _pauseTime).TotalSeconds > 10.0)
					{
						DisconnectionCleanup(Multiplayer.Error.ConnectionLost);
					}
				}
			}
		}
	}
	
	#region MasterServer Callbacks
	
	/// <summary>
	/// Forcing Connecting first ensures DisconnectionCleanup runs and reports, even when this peer
	/// was already Disconnected.
	/// </summary>
	private void OnFailedToConnectToMasterServer(NetworkConnectionError connectionError)
	{
		DebugUtils.LogError("OnFailedToConnectToMasterServer(): " + connectionError);
		connectionState = Multiplayer.ConnectionState.Connecting;

		// We cannot use Multiplayer.Error.FailedToConnect since that signals to the app that we had a DC vs just being unable to use the backend
		DisconnectionCleanup(Multiplayer.Error.NetworkUnavailable);
	}
	
	/// <summary>
	/// Registration failures end the session unless a migration is under way. Success finishes
	/// startup for a server still in Connecting, since OnServerInitialized skipped that step when
	/// the master server is used.
	/// </summary>
	private void OnMasterServerEvent(MasterServerEvent eventType)
	{
		DebugUtils.Log("OnMasterServerEvent(): " + eventType);

		switch (eventType)
		{
		case MasterServerEvent.RegistrationFailedNoServer:
		case MasterServerEvent.RegistrationFailedGameType:
		case MasterServerEvent.RegistrationFailedGameName:
			if (connectionState != Multiplayer.ConnectionState.MigratingHost)
			{
				DisconnectionCleanup(Multiplayer.Error.NetworkUnavailable);
			}
			break;

		case MasterServerEvent.RegistrationSucceeded:
			if (Network.isServer && connectionState == Multiplayer.ConnectionState.Connecting)
			{
				SetupEventsForServer();
			}
			break;

		case MasterServerEvent.HostListReceived:
			return;

		default:
			return;
		}
	}

	#endregion

	/// <summary>
	/// Only an active server tears down, reporting NetworkUnavailable.
	/// </summary>
	private void OnFailedToBroadcastLAN()
	{
		if (Network.isServer && connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			DisconnectionCleanup(Multiplayer.Error.NetworkUnavailable);
		}
	}


	#region Packet Cache

	/// <summary>
	/// A reliable send held back during host migration.
	/// </summary>
	private class PacketCache
	{
		public int targetPlayersMask;
		public byte[] packetData;
	}
	private List<PacketCache> _toSendCache;

	/// <summary>
	/// Resends queued packets in order, then clears the queue. Both callers set the state to
	/// Connected first, so Send transmits these packets instead of queueing them again.
	/// </summary>
	private void FlushPacketCache()
	{
		for (int cacheIndex = 0; cacheIndex < _toSendCache.Count; cacheIndex++)
		{
			Send(_toSendCache[cacheIndex].targetPlayersMask, _toSendCache[cacheIndex].packetData, true);
		}

		_toSendCache.Clear();
	}

	#endregion

	#endregion
}
