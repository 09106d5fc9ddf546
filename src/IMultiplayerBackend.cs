using System;

public interface IMultiplayerBackend
{
	event System.Action                 OnConnectedEvent;

	event System.Action<Multiplayer.Error> OnDisconnectedEvent;

	event System.Action<MultiplayerPlayer> OnPlayerWaitingToJoinEvent;

	event System.Action<MultiplayerPlayer> OnPlayerJoinedEvent;

	event System.Action<MultiplayerPlayer> OnPlayerLeftEvent;

	/// <summary>
	/// Indicates the player on this client machine "Switched to the Host" AND "Switched to client" notes
	/// </summary>
	event System.Action<MultiplayerPlayer/*old*/, MultiplayerPlayer/*new*/> OnHostMigrationEvent;

	event System.Action<byte[]>         PacketReceivedEvent;


	/// <summary>
	/// Returns nothing; the outcome arrives only through the events above.
	/// </summary>
	void RequestJoin();

	/// <summary>
	/// targetPlayersMask is an int, so it can hold at most 32 player bits, one per target.
	/// </summary>
	void Send( int targetPlayersMask, byte[] packetData, bool reliable );

	void Disconnect();


	Multiplayer.ConnectionState    connectionState		{ get; }
	bool                           isHost               { get; }
	//Indicates where to send client packets to.
	MultiplayerPlayer              hostPlayer           { get; }
}
