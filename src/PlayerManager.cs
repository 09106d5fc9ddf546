/*
 * Keeps the roster of match participants as PlayerInfo records and spawns their objects. On Start
 * it builds records for local humans plus bots, then for already connected remote peers,
 * registering each with ScoreController; network join and leave callbacks keep the roster current
 * afterwards. Spawning asks GameController for a position, then instantiates the prefab locally or
 * through the network; in networked games the object is linked to its record when the
 * OnPlayerSpawned RPC arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerManager : SingletonBehaviour<PlayerManager>
{
    [SerializeField]
    private GameObject _playerPrefab;

    // Connected players, including local players
    private List<PlayerInfo> _connectedPlayers;
	/// <summary>
	/// Holds local humans first, then bots; its index is each record's localPlayerIndex, and every
	/// entry is also in _connectedPlayers.
	/// </summary>
	private PlayerInfo[] _localPlayerInfo;
	public List<BotInfo> botInfo = new List<BotInfo>();

    private MultiplayerView _multiplayerView;

	public static string chosenPlayerName = "Player name";

	public Player GetLocalPlayer (int index)
	{
		// Returns null when the array is not built yet, the index is past its end, or the entry
		// has no spawned object.
		if (_localPlayerInfo != null && index < _localPlayerInfo.Length && _localPlayerInfo[index].playerObject != null)
		{
			return _localPlayerInfo[index].playerObject.GetComponent<Player>();
		}

		return null;
	}

	public PlayerInfo GetLocalPlayerInfo(int index)
	{
		if (_localPlayerInfo != null && index < _localPlayerInfo.Length)
		{
			return _localPlayerInfo[index];
		}

		return null;
	}

	public override void Awake()
	{
		base.Awake();
            
		// Bots are shuffled once per manager, so the bot a given index maps to, and thus its name,
		// can differ between sessions.
		botInfo.AddRange(BotData.instance.bots);
		botInfo.Shuffle();

		// Only the registered singleton instance builds the roster list; Start relies on it having
		// been created here.
		if (this == PlayerManager.instance)
		{
			_multiplayerView = GetComponent<MultiplayerView>();
            _connectedPlayers = new List<PlayerInfo>();
		}
		
		DebugUtils.SuppressWarning(_multiplayerView);
	}

    private void Start()
    {
		// Local records are created first, so they occupy the front of _connectedPlayers ahead of
		// remote peers.
		CreateLocalPlayersInfo();
		CreateRemotePlayersInfo();
    }

	public void SpawnLocalPlayers()
	{
		DebugUtils.Log("Spawning ", _localPlayerInfo.Length, " players");
		foreach (var playerInfo in _localPlayerInfo)
			SpawnPlayer(playerInfo);
	}

    private PlayerInfo CreateLocalPlayerInfo(int playerIndex)
    {
        PlayerInfo playerInfo = new PlayerInfo();
        // Every local and bot record shares this peer's own network player, so GetPlayerInfo by
        // player index resolves to the first of them.
        playerInfo.multiplayerPlayer = Multiplayer.player;
        playerInfo.playerObject = null;
        playerInfo.isLocal = true;
		playerInfo.localPlayerIndex = playerIndex;

		// Indices at or above numLocalPlayers are bots: for example with 2 humans and 3 bots,
		// indices 2 to 4 get isLocal false.
		if (playerIndex >= GameSession.instance.numLocalPlayers)
			playerInfo.isLocal = false;
            
        return playerInfo;
    }

    private void CreateLocalPlayersInfo()
    {
		_localPlayerInfo = new PlayerInfo[GameSession.instance.numLocalPlayers + GameSession.instance.numBots];

        for (int i = 0; i < GameSession.instance.numLocalPlayers + GameSession.instance.numBots; ++i)
		{
            _localPlayerInfo[i] = CreateLocalPlayerInfo(i);
            _connectedPlayers.Add(_localPlayerInfo[i]);
            ScoreController.instance.PlayerJoined(_localPlayerInfo[i]);
        }
        
		DebugUtils.Log("Created local player info for ", _localPlayerInfo.Length, " players");
    }

    private void CreateRemotePlayersInfo()
    {
        if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
        {
            foreach (var otherPlayer in Multiplayer.players)
            {
                // Skips this peer itself and peers not in the Connected state; remote records all
                // use localPlayerIndex 0.
                if (Multiplayer.player != otherPlayer && otherPlayer.state == MultiplayerPlayer.ConnectionState.Connected)
                {
                    PlayerInfo info = new PlayerInfo();
                    info.multiplayerPlayer = otherPlayer;
                    info.playerObject = null;
                    info.isLocal = false;
                    info.localPlayerIndex = 0;
                    _connectedPlayers.Add(info);
                    ScoreController.instance.PlayerJoined(info);
                }
            }
        }
    }

    private void SpawnPlayer(PlayerInfo player)
    {   
        // The spawn point arrives through a callback, so the object exists only once
        // GameController invokes it.
        GameController.instance.RequestSpawnPoint(player, (Vector3 spawnPosition, Quaternion spawnRotation) => {
            GameObject spawnedPlayer = null;
            // Networked spawns do not set playerObject here; OnPlayerSpawned links it when the
            // view is known.
            if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
            {
                // Instantiate a networked clone
                spawnedPlayer = Multiplayer.NetworkInstantiate(_playerPrefab, spawnPosition, spawnRotation);

            }
            else
            {
                spawnedPlayer = Instantiate(_playerPrefab, spawnPosition, spawnRotation) as GameObject;

                // Offline, non-local records are bots, so their PlayerBot component is switched
                // on.
                if (!player.isLocal)
                {
                    PlayerBot bot = spawnedPlayer.GetComponent<PlayerBot>();
                    if (bot != null)
                        bot.enabled = true;
                }

                // OnObjectSpawned receives the record before playerObject is assigned on the next
                // line.
                spawnedPlayer.SendMessage("OnObjectSpawned", player, SendMessageOptions.DontRequireReceiver);
                player.playerObject = spawnedPlayer;
            }
        });
    }


    [RPC]
    private void OnPlayerSpawned(MultiplayerPlayer player, int viewId)
    {
        MultiplayerView view = MultiplayerView.Find(viewId);
        // Records are found by player index, and both the view and the record must be found before
        // the object is linked and told it spawned.
        PlayerInfo info = GetPlayerInfo(player);
        
        if (view != null && info != null)
        {
            info.playerObject = view.gameObject;
            
            view.gameObject.SendMessage("OnObjectSpawned", info, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SendGameStateToClient(MultiplayerPlayer player)
    {
    }

    [RPC]
    private void OnReceiveGameStateRequest(MultiplayerPlayer sender)
    {
        DebugUtils.Log("Received game state request from ", sender.name, " and replying with ", GameController.instance.stateMachine.state);
        SendGameStateToClient(sender);
    }

    private void OnMultiplayerPlayerJoined(MultiplayerPlayer mpPlayer)
    {
        // Joins of this peer itself are ignored; the join message is shown on every HUD only once
        // this peer is connected.
        if (mpPlayer != Multiplayer.player)
        {
            PlayerInfo player = new PlayerInfo();
            player.isLocal = false;
            player.multiplayerPlayer = mpPlayer;
            _connectedPlayers.Add(player);
            ScoreController.instance.PlayerJoined(player);
			if (Multiplayer.player.isConnected)
			{
				foreach (var playerHud in CameraController.instance.playerHUDs)
					playerHud.ShowGenericMessage(mpPlayer.name + " joined the match");
			}
        }
    }

    private void OnMultiplayerPlayerLeft(MultiplayerPlayer player)
    {
        PlayerInfo playerInfo = GetPlayerInfo(player);
        if (playerInfo != null)
        {
            _connectedPlayers.Remove(playerInfo);
            ScoreController.instance.PlayerLeft(playerInfo);
			foreach (var playerHud in CameraController.instance.playerHUDs)
				playerHud.ShowGenericMessage(player.name + " left the match");
        }
    }

    /// <summary>
    /// Linear search comparing multiplayerPlayer.playerIndex; returns the first match, or logs a
    /// warning and returns null.
    /// </summary>
    public PlayerInfo GetPlayerInfo(MultiplayerPlayer player)
    {
        for (int i = 0; i < _connectedPlayers.Count; ++i) 
        {
            PlayerInfo playerInfo = _connectedPlayers[i];
            if (playerInfo.multiplayerPlayer.playerIndex == player.playerIndex)
                return playerInfo;
        }

        DebugUtils.LogWarning("Could not find player info for ", player.name);
        return null;
    }

    public List<GameObject> GetPlayerObjects()
    {
        var playerObjects = new List<GameObject>();
        if (_connectedPlayers != null)
        {
            foreach (var player in _connectedPlayers)
            {
                if (player.playerObject != null)
                    playerObjects.Add(player.playerObject);
            }
        }

        return playerObjects;
    }

    public List<Player> GetLocalPlayers()
    {
        List<Player> players = new List<Player>();
        
        if (_localPlayerInfo != null)
        {
            foreach (var player in _localPlayerInfo)
                players.Add (player.playerObject.GetComponent<Player>());
        }

        return players;
    }

    private List<PlayerInfo> GetConnectedNetworkPlayers()
    {
        var connectedPlayers = new List<PlayerInfo>();
        foreach (var player in _connectedPlayers)
        {
            connectedPlayers.Add(player);
        }

        return connectedPlayers;
    }

    public List<PlayerInfo> GetAllPlayerInfos()
    {
        return _connectedPlayers;
    }

    /// <summary>
    /// Networked objects are destroyed through Multiplayer.NetworkDestroy, others with Destroy; the
    /// final loop clears playerObject on every roster record, local ones included.
    /// </summary>
    public void DestroyPlayerObjects()
    {	
		foreach (var info in _localPlayerInfo)
		{
			if (info.playerObject != null)
			{
				if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
				{
					Multiplayer.NetworkDestroy(info.playerObject);
					info.playerObject = null;
				}
				else
				{
					Destroy(info.playerObject);
				}
			}
		}

        foreach(var player in _connectedPlayers)
			player.playerObject = null;
    }
}
