using UnityEngine;

public class MultiplayerPlayer
{
	public MultiplayerPlayer ()
	{
		DebugUtils.Log("MultiplayerPlayer object was created: constructor called");
	}

	/// <summary>
	/// Per-player state, separate from the session's Multiplayer.ConnectionState.
	/// </summary>
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		WaitingToJoin,
		Connected
	}
	
	public ConnectionState state;
	
	public string			name = "Player";
	/// <summary>
	/// Must match across machines. Packets identify players by this value.
	/// </summary>
	public int				playerIndex;

	public Texture2D		profilePicture;	// If this is null, the platform hasn't provided a picture yet

	public bool isConnected 
	{
		get { return state == ConnectionState.Connected; }
	}
}
