using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Bridges a Google Play real-time room to Multiplayer. As with Game Center, player indices and the
/// host come from sorting the participant ids, so every peer works out the same order. Every
/// message starts with one byte: a game packet or a join notice.
/// </summary>
public class GPGSMultiplayerBackend : MonoBehaviour, IMultiplayerBackend
{
	// IMultiplayerBackend
	public event Action OnConnectedEvent;
	public event Action<Multiplayer.Error> OnDisconnectedEvent;
	public event Action<MultiplayerPlayer> OnPlayerWaitingToJoinEvent;
	public event Action<MultiplayerPlayer> OnPlayerJoinedEvent;
	public event Action<MultiplayerPlayer> OnPlayerLeftEvent;
	public event Action<MultiplayerPlayer,MultiplayerPlayer> OnHostMigrationEvent;
	public event Action<byte[]> PacketReceivedEvent;

	public Multiplayer.ConnectionState connectionState { get; private set; }
	public bool isHost { get { return Multiplayer.player == hostPlayer; } }
	public MultiplayerPlayer hostPlayer { get; private set; }

	public bool isSignedIn
	{
		get { return PlayGameServices.isSignedIn(); }
	}

	const byte PacketMessage = 0;
	const byte JoinMessage = 1;

	Dictionary<MultiplayerPlayer, string> _participantIds = new Dictionary<MultiplayerPlayer, string>();
	Action<bool> _onSignIn;

	#region MonoBehaviour
	void OnEnable()
	{
		PlayGameServices.authenticationSucceededEvent += OnAuthenticationSucceeded;
		PlayGameServices.authenticationFailedEvent += OnAuthenticationFailed;
		PlayGameServicesMultiplayer.roomConnectedEvent += OnRoomConnected;
		PlayGameServicesMultiplayer.peersDisconnectedEvent += OnPeersDisconnected;
		PlayGameServicesMultiplayer.messageReceivedEvent += OnMessageReceived;
		PlayGameServicesMultiplayer.invitationReceivedEvent += OnInvitationReceived;
		PlayGameServicesMultiplayer.invitationAcceptedEvent += OnInvitationAccepted;
	}

	void OnDisable()
	{
		PlayGameServices.authenticationSucceededEvent -= OnAuthenticationSucceeded;
		PlayGameServices.authenticationFailedEvent -= OnAuthenticationFailed;
		PlayGameServicesMultiplayer.roomConnectedEvent -= OnRoomConnected;
		PlayGameServicesMultiplayer.peersDisconnectedEvent -= OnPeersDisconnected;
		PlayGameServicesMultiplayer.messageReceivedEvent -= OnMessageReceived;
		PlayGameServicesMultiplayer.invitationReceivedEvent -= OnInvitationReceived;
		PlayGameServicesMultiplayer.invitationAcceptedEvent -= OnInvitationAccepted;
	}
	#endregion

	#region Sign-in
	/// <summary>
	/// onComplete (may be null) hears true once signed in, false when sign-in is refused. A
	/// player already signed in hears true at once.
	/// </summary>
	public void SignIn( Action<bool> onComplete )
	{
		if( isSignedIn )
		{
			if( onComplete != null )
				onComplete( true );
			return;
		}

		_onSignIn = onComplete;
		PlayGameServices.authenticate();
	}

	void OnAuthenticationSucceeded( string playerId )
	{
		EndSignIn( true );
	}

	void OnAuthenticationFailed( string error )
	{
		DebugUtils.LogError( "Google Play sign-in failed: " + error );
		EndSignIn( false );
	}

	void EndSignIn( bool successful )
	{
		Action<bool> onSignIn = _onSignIn;
		_onSignIn = null;

		if( onSignIn != null )
			onSignIn( successful );
	}

	/// <summary>
	/// Runs the room request once signed in; a refused sign-in ends the connection attempt.
	/// </summary>
	void ConnectSignedIn( Action roomRequest )
	{
		if( connectionState != Multiplayer.ConnectionState.Disconnected )
		{
			DebugUtils.LogError( "Already in a match" );
			return;
		}

		connectionState = Multiplayer.ConnectionState.Connecting;

		SignIn( delegate( bool successful ) {
			if( !successful )
				DisconnectCleanup( Multiplayer.Error.FailedToAuthenticate );
			else if( connectionState == Multiplayer.ConnectionState.Connecting )
				roomRequest();
		} );
	}
	#endregion

	#region Matches
	/// <summary>
	/// With useMatchMakerUI the player picks opponents, otherwise a quick match with strangers.
	/// </summary>
	public void FindMatch( int minPlayers, int maxPlayers, bool useMatchMakerUI )
	{
		ConnectSignedIn( delegate() {
			if( useMatchMakerUI )
				PlayGameServicesMultiplayer.showPlayerSelector( minPlayers - 1, maxPlayers - 1 );
			else
				PlayGameServicesMultiplayer.createQuickMatch( minPlayers - 1, maxPlayers - 1 );
		} );
	}

	public void AcceptInvite( string invitationId )
	{
		ConnectSignedIn( delegate() { PlayGameServicesMultiplayer.acceptInvitation( invitationId ); } );
	}

	public void ViewInvites()
	{
		ConnectSignedIn( delegate() { PlayGameServicesMultiplayer.showInvitationInbox(); } );
	}

	void OnRoomConnected( bool successful )
	{
		if( connectionState != Multiplayer.ConnectionState.Connecting )
			return;

		if( !successful )
		{
			DisconnectCleanup( Multiplayer.Error.FailedToConnect );
			return;
		}

		string localId = PlayGameServicesMultiplayer.getLocalParticipantId();
		List<string> ids = new List<string>( PlayGameServicesMultiplayer.getParticipantIds() );
		ids.Sort( string.CompareOrdinal );

		Multiplayer.players.Clear();
		_participantIds.Clear();

		for( int i = 0; i < ids.Count; i++ )
		{
			MultiplayerPlayer player = ids[i] == localId ? Multiplayer.player : new MultiplayerPlayer();
			player.playerIndex = i;
			player.state = MultiplayerPlayer.ConnectionState.WaitingToJoin;
			if( player != Multiplayer.player )
				player.name = ids[i];
			Multiplayer.players.Add( player );
			_participantIds[player] = ids[i];
		}

		// The lowest id hosts, so all peers agree without exchanging messages.
		hostPlayer = Multiplayer.players[0];
		connectionState = Multiplayer.ConnectionState.Connected;

		if( OnConnectedEvent != null )
			OnConnectedEvent();

		foreach( MultiplayerPlayer player in Multiplayer.players )
		{
			if( OnPlayerWaitingToJoinEvent != null )
				OnPlayerWaitingToJoinEvent( player );
		}
	}

	void OnPeersDisconnected( string[] participantIds )
	{
		foreach( string participantId in participantIds )
		{
			MultiplayerPlayer player = GetPlayer( participantId );
			if( player == null )
				continue;

			_participantIds.Remove( player );
			Multiplayer.players.Remove( player );

			if( OnPlayerLeftEvent != null )
				OnPlayerLeftEvent( player );

			if( player == hostPlayer && Multiplayer.players.Count > 0 )
			{
				hostPlayer = Multiplayer.players[0];

				if( OnHostMigrationEvent != null )
					OnHostMigrationEvent( player, hostPlayer );
			}
		}

		// Nobody left to play with.
		if( connectionState == Multiplayer.ConnectionState.Connected && Multiplayer.players.Count <= 1 )
		{
			PlayGameServicesMultiplayer.leaveRoom();
			DisconnectCleanup( Multiplayer.Error.ConnectionLost );
		}
	}

	/// <summary>
	/// GameSession keeps the invite until the menus offer it (OnMultiplayerInvited).
	/// </summary>
	void OnInvitationReceived( string invitationId )
	{
		foreach( UnityEngine.Object gameObj in FindObjectsOfType( typeof(GameObject) ) )
		{
			(gameObj as GameObject).SendMessage( "OnMultiplayerInvited", invitationId, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// An invite accepted outside the game: the title menu joins it through AcceptInvite.
	/// </summary>
	void OnInvitationAccepted( string invitationId )
	{
		if( GameSession.hasInstance )
		{
			GameSession.instance.awaitingInviteId = invitationId;
			GameSession.instance.inviteStatus = GameSession.InviteStatus.InviteAccepted;
		}
	}
	#endregion

	#region IMultiplayerBackend
	/// <summary>
	/// Bit i of the mask targets player index i; the local player is skipped.
	/// </summary>
	public void Send( int targetPlayersMask, byte[] packetData, bool reliable )
	{
		if( targetPlayersMask == 0 || connectionState != Multiplayer.ConnectionState.Connected )
			return;

		List<string> targets = new List<string>();
		foreach( KeyValuePair<MultiplayerPlayer, string> pair in _participantIds )
		{
			if( pair.Key != Multiplayer.player && pair.Key.playerIndex < 32 && (targetPlayersMask & (1 << pair.Key.playerIndex)) != 0 )
				targets.Add( pair.Value );
		}

		if( targets.Count == 0 )
			return;

		byte[] message = new byte[packetData.Length + 1];
		message[0] = PacketMessage;
		Array.Copy( packetData, 0, message, 1, packetData.Length );
		PlayGameServicesMultiplayer.sendMessage( targets.ToArray(), message, reliable );
	}

	/// <summary>
	/// Marks the local player joined, then tells the others to do the same.
	/// </summary>
	public void RequestJoin()
	{
		if( connectionState == Multiplayer.ConnectionState.Connected && Multiplayer.player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin )
		{
			OnPlayerJoined( Multiplayer.player );

			List<string> others = new List<string>();
			foreach( KeyValuePair<MultiplayerPlayer, string> pair in _participantIds )
			{
				if( pair.Key != Multiplayer.player )
					others.Add( pair.Value );
			}
			PlayGameServicesMultiplayer.sendMessage( others.ToArray(), new byte[] { JoinMessage }, true );
		}
		else
		{
			DebugUtils.LogError( "Could not request join. Connection state: " + connectionState + " player state: " + Multiplayer.player.state );
		}
	}

	public void Disconnect()
	{
		PlayGameServicesMultiplayer.leaveRoom();
		DisconnectCleanup( Multiplayer.Error.NoError );
	}
	#endregion

	void OnMessageReceived( string senderId, byte[] message )
	{
		if( connectionState != Multiplayer.ConnectionState.Connected || message.Length == 0 )
			return;

		if( message[0] == JoinMessage )
		{
			OnPlayerJoined( GetPlayer( senderId ) );
		}
		else if( PacketReceivedEvent != null )
		{
			byte[] packet = new byte[message.Length - 1];
			Array.Copy( message, 1, packet, 0, packet.Length );
			PacketReceivedEvent( packet );
		}
	}

	/// <summary>
	/// Only a WaitingToJoin player moves to Connected, so a repeated notice is heard once.
	/// </summary>
	void OnPlayerJoined( MultiplayerPlayer player )
	{
		if( player != null && player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin )
		{
			player.state = MultiplayerPlayer.ConnectionState.Connected;
			if( OnPlayerJoinedEvent != null )
				OnPlayerJoinedEvent( player );
		}
	}

	MultiplayerPlayer GetPlayer( string participantId )
	{
		foreach( KeyValuePair<MultiplayerPlayer, string> pair in _participantIds )
		{
			if( pair.Value == participantId )
				return pair.Key;
		}
		return null;
	}

	/// <summary>
	/// The state guard raises OnDisconnectedEvent once. Afterwards the player list holds just the
	/// local player.
	/// </summary>
	void DisconnectCleanup( Multiplayer.Error error )
	{
		if( connectionState != Multiplayer.ConnectionState.Disconnected )
		{
			Multiplayer.player.state = MultiplayerPlayer.ConnectionState.Disconnected;
			Multiplayer.players.Clear();
			Multiplayer.players.Add( Multiplayer.player );
			_participantIds.Clear();
			hostPlayer = null;

			connectionState = Multiplayer.ConnectionState.Disconnected;

			if( OnDisconnectedEvent != null )
				OnDisconnectedEvent( error );
		}
	}
}
