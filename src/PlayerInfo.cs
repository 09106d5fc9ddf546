/*
 * Links one participant (local human, bot or remote peer) to its spawned object and network
 * identity, choosing a display name from connection state, botmatch mode or the manager's bot
 * list.
 */
using UnityEngine;

public class PlayerInfo
{
	public GameObject playerObject;
	public MultiplayerPlayer multiplayerPlayer;
	public int localPlayerIndex;
	public bool isLocal = true;

	public Player player
	{
		get 
		{
			if (playerObject == null)
				return null;
			return playerObject.GetComponent<Player>();
		}
	}
	
	public string name
	{
		get
		{
			if (Multiplayer.connectionState != Multiplayer.ConnectionState.Disconnected && multiplayerPlayer != null)
				return multiplayerPlayer.name;
			if (isLocal)
				return GameSession.isBotmatch ? multiplayerPlayer.name : "Player " + (localPlayerIndex + 1);
			return PlayerManager.instance.botInfo[localPlayerIndex].name;
		}
	}
}
