/*
 * Implements IMultiplayerBackend on top of Game Center. FindMatch moves to Connecting, signs the
 * local player in if needed, then starts matchmaking, and the Game Center manager events drive
 * everything after that. Each peer gets a MultiplayerPlayer plus a PlayerMetaData record tying it
 * to its Game Center id. Send, RequestJoin and disconnect handling use those records to map
 * players to ids. When the expected peers have connected, SendConnectionEvents orders players by
 * id, picks the host, raises the connection events and replays packets queued meanwhile. While
 * connected, a coroutine lets the host ask for more players, and losing the host moves hosting to
 * the lowest remaining index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameCenterMultiplayerBackend : MonoBehaviour, IMultiplayerBackend
{
	public bool enablePlayerPortraits;

	/// <summary>
	/// Packets that arrive before the match is Connected. OnPacket appends here, and
	/// SendConnectionEvents replays them in arrival order and then clears the list.
	/// </summary>
	List<byte[]> _packetReceiveQueue;
	/// <summary>
	/// Links each MultiplayerPlayer, the local one included, to its Game Center id. Lookups in
	/// either direction scan this list linearly.
	/// </summary>
	List<PlayerMetaData> _playerMetaData;
	/// <summary>
	/// True while an add-players request is outstanding, so the search coroutine issues at most one
	/// at a time. It is cleared when a request fails or when a late player arrives while Connected.
	/// </summary>
	bool _addingNewPlayers;
	/// <summary>
	/// Peers still to connect before the match counts as established. It is set from the
	/// matchmaker's count and decremented per connection while Connecting.
	/// </summary>
	int _expectedConnectingPlayers;
	/// <summary>
	/// Deferred FindMatchInternal call. It runs once after authentication succeeds and is dropped
	/// if authentication fails.
	/// </summary>
	Action _toDoOnAuthentication;
	/// <summary>
	/// When false, the host never asks Game Center for extra players after connecting.
	/// </summary>
	public bool searchForExtraPlayers = true;


	// IMultiplayerBackend
	public event Action OnConnectedEvent;
	public event Action<Multiplayer.Error> OnDisconnectedEvent;
	public event Action<MultiplayerPlayer> OnPlayerWaitingToJoinEvent;
	public event Action<MultiplayerPlayer> OnPlayerJoinedEvent;
	public event Action<MultiplayerPlayer> OnPlayerLeftEvent;
	public event Action<MultiplayerPlayer,MultiplayerPlayer> OnHostMigrationEvent;
	public event Action<byte[]> PacketReceivedEvent;
	/// <summary>
	/// Bits 0 to 3 of targetPlayersMask select player indices, and the local index is always
	/// skipped. For example, mask 0b0101 with local index 0 targets only index 2. Even then, that
	/// player is sent to only if it is WaitingToJoin or Connected and has a known id.
	/// </summary>
	public void Send( int targetPlayersMask, byte[] packetData, bool reliable )
	{
		// A zero mask returns before any lookup, so it produces no warning.
		if( targetPlayersMask == 0 )
			return;

		List<string> peersToMessage = new List<string>();

		// Only four indices are checked, so mask bits above bit 3 are ignored.
		for( int i = 0; i < 4; i++ )
		{
			if( Multiplayer.player.playerIndex != i && (targetPlayersMask & (1 << i)) > 0 )
			{
				MultiplayerPlayer player = Multiplayer.GetPlayerFromIndex( i );
				if( player != null )
				{
					if( player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin || player.state == MultiplayerPlayer.ConnectionState.Connected )
					{
						PlayerMetaData metaData = GetMetaData( player );
						if( metaData != null )
							peersToMessage.Add( metaData.playerId );
					}
				}
			}
		}

		if( peersToMessage.Count > 0 )
		{
			// Peers deliver the data to OnPacket on a GameObject with this object's name, which
			// Awake sets.
			GameCenterMultiplayerBinding.sendRawMessageToPeers( peersToMessage.ToArray(), gameObject.name, "OnPacket", packetData, reliable );
		}
		else
		{
			DebugUtils.LogWarning( "Not sending this packet to anyone!" );
		}
	}
	/// <summary>
	/// Cancels both a live match and a pending programmatic request. DisconnectCleanup then reports
	/// NoError, but only if a connection was in progress.
	/// </summary>
	public void Disconnect()
	{
		GameCenterMultiplayerBinding.disconnectFromMatch();
		GameCenterMultiplayerBinding.cancelProgrammaticMatchRequest();

		DisconnectCleanup( Multiplayer.Error.NoError );
	}
	/// <summary>
	/// Marks the local player Connected locally, which raises OnPlayerJoinedEvent. It then
	/// broadcasts its id reliably so peers run OnPlayerJoined for it too. This is valid only after
	/// SendConnectionEvents has left the local player WaitingToJoin.
	/// </summary>
	public void RequestJoin()
	{
		if( connectionState == Multiplayer.ConnectionState.Connected && Multiplayer.player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin )
		{
			string playerId = GetPlayerId( Multiplayer.player );
			OnPlayerJoined( playerId );
			GameCenterMultiplayerBinding.sendMessageToAllPeers( gameObject.name, "OnPlayerJoined", playerId, true );
		}
		else
		{
			DebugUtils.LogError( "Could not request join. Connection state: " + connectionState + " player state: " + Multiplayer.player.state );
		}
	}

	public Multiplayer.ConnectionState connectionState { get; private set; }
	/// <summary>
	/// Reference comparison against the host chosen by AssignPlayerIndices or MigrateHost.
	/// </summary>
	public bool isHost { get { return Multiplayer.player == hostPlayer; } }
	public MultiplayerPlayer hostPlayer { get; private set; }

	class PlayerMetaData
	{
		public MultiplayerPlayer multiplayerPlayer;
		public string playerId;
	}

	#region MonoBehaviour
	void Awake()
	{
		// Send and RequestJoin pass gameObject.name as the receiver of peers' messages, so the
		// name is fixed to the type name here.
		gameObject.name = GetType().ToString();

		_playerMetaData = new List<PlayerMetaData>();
		_packetReceiveQueue = new List<byte[]>();
	}
	void Start()
	{
	}
	void OnEnable()
	{
		// Paired with the removals in OnDisable, so a disabled backend gets no Game Center
		// callbacks.
		GameCenterMultiplayerManager.playerAuthenticatedEvent += OnPlayerAuthenticated;
		GameCenterMultiplayerManager.playerFailedToAuthenticateEvent += OnPlayerFailedToAuthenticate;
		GameCenterMultiplayerManager.matchmakerCancelledEvent += OnMatchMakerCancelled;
		GameCenterMultiplayerManager.matchmakerFailedEvent += OnMatchMakerFailed;
		GameCenterMultiplayerManager.matchmakerFoundMatchEvent += OnMatchMakerFoundMatch;
		GameCenterMultiplayerManager.playerConnectedEvent += OnGCPlayerConnected;
		GameCenterMultiplayerManager.playerDisconnectedEvent += OnGCPlayerDisconnected;
		GameCenterMultiplayerManager.addPlayersFailedEvent += OnGCAddPlayersFailed;
	}
	void OnDisable()
	{
		GameCenterMultiplayerManager.playerAuthenticatedEvent -= OnPlayerAuthenticated;
		GameCenterMultiplayerManager.playerFailedToAuthenticateEvent -= OnPlayerFailedToAuthenticate;
		GameCenterMultiplayerManager.matchmakerCancelledEvent -= OnMatchMakerCancelled;
		GameCenterMultiplayerManager.matchmakerFailedEvent -= OnMatchMakerFailed;
		GameCenterMultiplayerManager.matchmakerFoundMatchEvent -= OnMatchMakerFoundMatch;
		GameCenterMultiplayerManager.playerConnectedEvent -= OnGCPlayerConnected;
		GameCenterMultiplayerManager.playerDisconnectedEvent -= OnGCPlayerDisconnected;
		GameCenterMultiplayerManager.addPlayersFailedEvent -= OnGCAddPlayersFailed;
	}
	#endregion

	/// <summary>
	/// Signs the local player in first when needed; a refused sign-in ends in FailedToAuthenticate.
	/// </summary>
	public void FindMatch( int minPlayers = 2, int maxPlayers = 4, bool useMatchMaker = false )
	{
		// Only one match attempt is allowed at a time; any state but Disconnected is refused.
		if( connectionState != Multiplayer.ConnectionState.Disconnected )
		{
			DebugUtils.LogError( "Already in a match" );
			return;
		}

		// Set before authentication so that a second FindMatch is refused and a failed sign-in
		// still passes DisconnectCleanup's state check.
		connectionState = Multiplayer.ConnectionState.Connecting;

		if( GameCenterMultiplayerBinding.isPlayerAuthenticated() )
		{
			FindMatchInternal( minPlayers, maxPlayers, useMatchMaker );
		}
		else
		{
			// The closure captures the arguments, and OnPlayerAuthenticated runs it once.
			_toDoOnAuthentication = () => FindMatchInternal( minPlayers, maxPlayers, useMatchMaker );
			GameCenterMultiplayerBinding.authenticateLocalPlayer();
		}
	}

	/// <summary>
	/// The local player's Game Center id joins the metadata, so it sorts with the others.
	/// </summary>
	void FindMatchInternal( int minPlayers, int maxPlayers, bool useMatchMaker )
	{
		// Clears everything left from an earlier match, leaving the local player as the only
		// entry.
		_playerMetaData.Clear();
		_packetReceiveQueue.Clear();
		Multiplayer.players.Clear();
		Multiplayer.players.Add( Multiplayer.player );
		Multiplayer.player.state = MultiplayerPlayer.ConnectionState.Connecting;

		PlayerMetaData localMetaData = new PlayerMetaData();
		localMetaData.multiplayerPlayer = Multiplayer.player;
		localMetaData.playerId = Social.localUser.id;
		_playerMetaData.Add( localMetaData );

		if( useMatchMaker )
			GameCenterMultiplayerBinding.showMatchmakerWithMinMaxPlayers( minPlayers, maxPlayers );
		else
			GameCenterMultiplayerBinding.findMatchProgrammatically( minPlayers, maxPlayers );
	}

	/// <summary>
	/// Does nothing when already Disconnected, so overlapping paths such as Disconnect after a
	/// cancel raise OnDisconnectedEvent only once.
	/// </summary>
	void DisconnectCleanup( Multiplayer.Error error ) 
	{
		if( connectionState != Multiplayer.ConnectionState.Disconnected )
		{
			Multiplayer.player.state = MultiplayerPlayer.ConnectionState.Disconnected;
			Multiplayer.players.Clear();
			Multiplayer.players.Add( Multiplayer.player );

			_playerMetaData.Clear();

			connectionState = Multiplayer.ConnectionState.Disconnected;

			if( OnDisconnectedEvent != null )
			{
				OnDisconnectedEvent( error );
			}
		}
	}

	/// <summary>
	/// Orders players by their Game Center ids and numbers them in that order. For example, ids
	/// "B", "A", "C" get indices 1, 0, 2, and "A" becomes host. Peers that sort the same ids the
	/// same way agree on indices without exchanging messages.
	/// </summary>
	void AssignPlayerIndices()
	{
		Multiplayer.players.Sort( ( MultiplayerPlayer x, MultiplayerPlayer y ) => 
		{
			// A player with no metadata sorts under the placeholder id from GetPlayerId.
			return GetPlayerId( x ).CompareTo( GetPlayerId( y ) );
		});

		for( int i = 0; i < Multiplayer.players.Count; i++ )
		{
			Multiplayer.players[i].playerIndex = i;
		}

		hostPlayer = Multiplayer.players[0];
	}

	/// <summary>
	/// Runs once per match, either when the last expected peer connects or when none were pending.
	/// Indices, host, local state and Connected are all set before any handler runs, so handlers
	/// see final values. Per-player waiting or joined events follow, and then the queued packets
	/// are replayed.
	/// </summary>
	void SendConnectionEvents()
	{
		AssignPlayerIndices();

		// Everything is connected, submit the playerIndex .. and also note the player index 0
		Multiplayer.player.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;
		connectionState = Multiplayer.ConnectionState.Connected;
		
		if( OnConnectedEvent != null )
		{
			OnConnectedEvent();
		}

		foreach( MultiplayerPlayer player in Multiplayer.players )
		{
			if( player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin )
			{
				if( OnPlayerWaitingToJoinEvent != null )
				{
					OnPlayerWaitingToJoinEvent( player );
				}
			}

			if( player.state == MultiplayerPlayer.ConnectionState.Connected )
			{
				if( OnPlayerJoinedEvent != null )
				{
					OnPlayerJoinedEvent( player );
				}
			}
		}

		// Flush out received packets..
		for( int i = 0; i < _packetReceiveQueue.Count; i++ )
		{
			if( PacketReceivedEvent != null )
				PacketReceivedEvent( _packetReceiveQueue[i] );
		}
		_packetReceiveQueue.Clear();
	}

	void OnPlayerAuthenticated()
	{
		// The action is cleared after it runs, so a later authentication event with no FindMatch
		// pending does nothing.
		if( _toDoOnAuthentication != null )
		{
			_toDoOnAuthentication();
			_toDoOnAuthentication = null;
		}
	}

	void OnPlayerProfileLoaded( string imagePath )
	{
	}
	
	void OnPlayerFailedToAuthenticate( string error )
	{
		DebugUtils.LogError( "Failed to authenticate with error: " + error );

		// Dropping the deferred action keeps a later successful sign-in from starting a match
		// nobody asked for now.
		_toDoOnAuthentication = null;

		DisconnectCleanup( Multiplayer.Error.FailedToAuthenticate );
	}

	void OnMatchMakerCancelled()
	{
		DisconnectCleanup( Multiplayer.Error.NoError );
	}
	
	void OnMatchMakerFailed( string error )
	{
		DebugUtils.LogError( "Match maker failed with error: " + error );
		DisconnectCleanup( Multiplayer.Error.FailedToConnect );
	}

	/// <summary>
	/// numPlayers is taken as the count of peers still to connect. Ids already reported but lacking
	/// metadata go through OnGCPlayerConnected, which decrements the count. For example, with
	/// numPlayers 1 and that peer already listed, the count reaches 0 there and
	/// SendConnectionEvents runs from that call.
	/// </summary>
	void OnMatchMakerFoundMatch( int numPlayers )
	{
		_expectedConnectingPlayers = numPlayers;
		DebugUtils.Log( "Connected with " + numPlayers + " players" );
		
		string[] connectedPlayers = GameCenterMultiplayerBinding.getAllConnectedPlayerIds();
		
		foreach( string playerId in connectedPlayers )
		{
			// Empty ids are skipped, and ids that already have metadata are not added twice.
			if( playerId != string.Empty )
			{
				DebugUtils.Log( "Connected player: " + playerId );
				if( GetMetaData( playerId ) == null )
				{
					OnGCPlayerConnected( playerId );
				}
			}
		}

		// Handles a count of zero. The Connecting check keeps SendConnectionEvents from running a
		// second time if OnGCPlayerConnected already ran it.
		if( _expectedConnectingPlayers == 0 && connectionState == Multiplayer.ConnectionState.Connecting )
		{
			SendConnectionEvents();
		}

		// Start checking if we can add more players..
		StartCoroutine( SearchForMorePlayers() );
	}
	
	/// <summary>
	/// Gives the newcomer the lowest free index; with 0 and 1 taken it probes 0, then 1, and takes
	/// 2. Its display name is its Game Center id. AssignPlayerIndices later replaces these
	/// provisional indices, but only for players who connect before the match is Connected.
	/// </summary>
	void OnGCPlayerConnected( string playerId )
	{
		DebugUtils.Log( "Player " + playerId + " connected" );

		MultiplayerPlayer player = new MultiplayerPlayer();
		player.playerIndex = 0;
		while( Multiplayer.GetPlayerFromIndex( player.playerIndex ) != null )
			player.playerIndex++;
		player.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;
		player.name = playerId;
		Multiplayer.players.Add( player );

		PlayerMetaData metaData = new PlayerMetaData();
		metaData.multiplayerPlayer = player;
		metaData.playerId = playerId;
		_playerMetaData.Add( metaData );

		SortPlayers();

		// Only players arriving after the match is Connected get an immediate waiting event.
		// Earlier arrivals are reported together by SendConnectionEvents.
		if( OnPlayerWaitingToJoinEvent != null && connectionState == Multiplayer.ConnectionState.Connected )
		{
			OnPlayerWaitingToJoinEvent( player );
			_addingNewPlayers = false;
		}

		// Haven't signaled connecting is done yet..
		if( _expectedConnectingPlayers > 0 && connectionState == Multiplayer.ConnectionState.Connecting )
		{
			_expectedConnectingPlayers--;

			if( _expectedConnectingPlayers == 0 )
			{
				SendConnectionEvents();
			}
		}
	}

	/// <summary>
	/// Unknown ids are ignored. The player is removed before OnPlayerLeftEvent is raised, and
	/// migration follows if the host left. If only the local player remains, the match ends with
	/// ConnectionLost.
	/// </summary>
	void OnGCPlayerDisconnected( string playerId )
	{
		DebugUtils.Log( "Player " + playerId + " disconnected" );

		PlayerMetaData metaData = GetMetaData( playerId );
		if( metaData != null )
		{
			_playerMetaData.Remove( metaData );
			Multiplayer.players.Remove( metaData.multiplayerPlayer );

			if( OnPlayerLeftEvent != null )
			{
				OnPlayerLeftEvent( metaData.multiplayerPlayer );
			}

			if( metaData.multiplayerPlayer == hostPlayer )
			{
				MigrateHost();
			}

			// We can't keep going, so I'm quitting now..
			if( Multiplayer.players.Count == 1 )
			{
				DisconnectCleanup( Multiplayer.Error.ConnectionLost );
			}
		}
	}

	void OnGCAddPlayersFailed( string error )
	{
		DebugUtils.Log( "Add players failed with error: " + error );
		_addingNewPlayers = false;
	}

	void OnLoadPlayerDataFailed( string error )
	{
		DebugUtils.Log( "Loading player data failed: " + error );
	}

	/// <summary>
	/// Sends OnMultiplayerInvited to every active GameObject; objects with no such method are
	/// passed over without error.
	/// </summary>
	void OnInviteRequestReceived()
	{
		DebugUtils.Log( "Received an invite for a multiplayer game" );

		UnityEngine.Object[] gameObjects = FindObjectsOfType( typeof(GameObject) );
		foreach( UnityEngine.Object gameObj in gameObjects )
		{
			(gameObj as GameObject).SendMessage( "OnMultiplayerInvited", string.Empty, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// Linear scan in which the first matching id wins; returns null when there is none.
	/// </summary>
	MultiplayerPlayer GetPlayer( string playerId ) 
	{
		foreach( var metaData in _playerMetaData )
		{
			if( metaData.playerId == playerId )
				return metaData.multiplayerPlayer;
		}

		return null;
	}

	PlayerMetaData GetMetaData( MultiplayerPlayer player ) 
	{
		foreach( var metaData in _playerMetaData )
		{
			if( metaData.multiplayerPlayer == player )
				return metaData;
		}
		
		return null;
	}
	
	PlayerMetaData GetMetaData( string playerId ) 
	{
		foreach( var metaData in _playerMetaData )
		{
			if( metaData.playerId == playerId )
				return metaData;
		}

		return null;
	}

	/// <summary>
	/// Returns a placeholder string instead of null, so string comparison in the sort never gets
	/// null.
	/// </summary>
	string GetPlayerId( MultiplayerPlayer player ) 
	{
		PlayerMetaData metaData = GetMetaData( player );
		if( metaData != null )
		{
			return metaData.playerId;
		}
		
		DebugUtils.LogError( "Player's id is unknown!" );
		return "Unknown_player";
	}

	/// <summary>
	/// Static, so it finds the backend through Multiplayer.backend and does nothing if another
	/// backend type is active. Packets are held until the match is Connected, so no handler sees
	/// data before indices are assigned.
	/// </summary>
	public static void OnPacket( byte[] packetData )
	{
		GameCenterMultiplayerBackend backend = Multiplayer.backend as GameCenterMultiplayerBackend;
		if( backend != null )
		{
			if( backend.connectionState != Multiplayer.ConnectionState.Connected )
			{
				backend._packetReceiveQueue.Add( packetData );
			}
			else
			{
				if( backend.PacketReceivedEvent != null )
					backend.PacketReceivedEvent( packetData );
			}
		}
	}

	/// <summary>
	/// Unlike OnPacket, it raises the event at once, whatever the connection state.
	/// Convert.FromBase64String throws FormatException on malformed text.
	/// </summary>
	public void OnBase64Packet( string packetData )
	{
		byte[] bytes = Convert.FromBase64String( packetData );

		if( PacketReceivedEvent != null )
			PacketReceivedEvent( bytes );
	}

	/// <summary>
	/// Orders by the current playerIndex, not by id; MigrateHost relies on this to find the lowest
	/// index.
	/// </summary>
	void SortPlayers()
	{
		Multiplayer.players.Sort( (x, y) => { 
			return x.playerIndex.CompareTo( y.playerIndex );
		});
	}

	/// <summary>
	/// Waits out Connecting, then every five seconds lets the host request more players while fewer
	/// than four are present and no request is pending. The coroutine ends when the state leaves
	/// Connected, including a direct fall from Connecting to Disconnected. Each
	/// OnMatchMakerFoundMatch starts another instance.
	/// </summary>
	IEnumerator SearchForMorePlayers()
	{
		_addingNewPlayers = false;

		while( connectionState == Multiplayer.ConnectionState.Connecting )
			yield return null;

		while( connectionState == Multiplayer.ConnectionState.Connected )
		{
			if( isHost && Multiplayer.players.Count < 4 && !_addingNewPlayers && searchForExtraPlayers )
			{
				GameCenterMultiplayerBinding.addPlayersToCurrentMatch( new string[0] );
				_addingNewPlayers = true;
			}	

			yield return CoroutineUtils.WaitForRealSeconds( 5f );
		}
		_addingNewPlayers = false;
	}

	/// <summary>
	/// Reached locally from RequestJoin and from peers' broadcasts. Only a WaitingToJoin player
	/// moves to Connected, so a repeated message raises no second event.
	/// </summary>
	void OnPlayerJoined( string playerId ) 
	{
		MultiplayerPlayer player = GetPlayer( playerId );
		if( player != null && player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin )
		{
			player.state = MultiplayerPlayer.ConnectionState.Connected;
			if( OnPlayerJoinedEvent != null )
			{
				OnPlayerJoinedEvent( player );
			}
		}
	}

	void OnGUI()
	{
		// Debug-build overlay in a 200-pixel strip at the right edge, listing each player's index,
		// name and state.
		if( Debug.isDebugBuild && connectionState != Multiplayer.ConnectionState.Disconnected )
		{
			GUILayout.BeginArea( new Rect( Screen.width - 200, 0f, 200f, 1000f) );
			GUILayout.Label( "" + connectionState );
			
			foreach( MultiplayerPlayer player in Multiplayer.players )
			{
				GUILayout.Label( player.playerIndex + " : " + player.name + " = " + player.state );
			}

			GUILayout.EndArea();
		}
	}
	
	/// <summary>
	/// Runs after the old host has been removed, and the remaining player with the lowest index
	/// becomes host. Each peer computes this from its own list.
	/// </summary>
	void MigrateHost()
	{
		MultiplayerPlayer oldHost = hostPlayer;

		SortPlayers();

		hostPlayer = Multiplayer.players[0];

		if( OnHostMigrationEvent != null )
		{
			OnHostMigrationEvent( oldHost, hostPlayer );
		}
	}
}
