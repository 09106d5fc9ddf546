/*
 * Debug immediate-mode GUI that sets GameSession options, hosts or joins games through the Unity
 * multiplayer backend and master server, and loads scenes asynchronously. The visible menu is a
 * delegate that OnGUI calls on every GUI event, inside a centred area half the screen in size.
 * Buttons switch menus by assigning another method to that delegate. Once a scene load starts, a
 * progress bar replaces every menu.
 */
using System;
using UnityEngine;

public class DebugSessionMenu : MonoBehaviour
{
    private const string gameType = "DebugSession";
    private const string gameName = "Debug game";
    private const string gameComment = "Debug comment";

    public string[] debugScenes;
	/// <summary>
	/// Set by LoadLevel and never cleared; while it is non-null, OnGUI draws only the progress bar.
	/// </summary>
	private AsyncOperation loadOperation;

	private string debugIP = "127.0.0.1";

	/// <summary>
	/// The menu method drawn on each GUI pass; it starts as LobbyMenu.
	/// </summary>
	private Action currentMenu;
	private UnityMultiplayerBackend unityBackend;
	private GameCenterMultiplayerBackend gameCenterBackend;

	/// <summary>
	/// The minimum button height is 5% of screen height, for example 54 pixels at 1080.
	/// </summary>
	private float minButtonHeight { get { return Screen.height * 0.05f; } }

	private void Awake()
	{
		currentMenu = LobbyMenu;
	}

	private void Start()
	{
		// Both backends are looked up in the loaded scene, and the Unity one becomes active at
		// once.
		unityBackend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		gameCenterBackend = FindObjectOfType(typeof(GameCenterMultiplayerBackend)) as GameCenterMultiplayerBackend;

		Multiplayer.SwitchBackend(unityBackend);

		MasterServer.ipAddress = BuildPrefs.GetString("masterServerAddress", "masterserver.example");
		// The NAT facilitator uses the same host as the master server, read from BuildPrefs with a
		// built-in default.
		Network.natFacilitatorIP = MasterServer.ipAddress;

		// Requested now so that PollHostList already has results when UnityMenu is first drawn.
		MasterServer.RequestHostList(gameType);
	}

	/// <summary>
	/// Draws a label with the current value and one button per enum value. It returns the clicked
	/// value, or the input value when nothing is clicked. The label shows the value from before
	/// this pass's click.
	/// </summary>
	private T SelectEnum<T>(string label, T current) where T : struct, IConvertible
	{
		GUILayout.BeginHorizontal();

		GUILayout.Label(label + ": " + current.ToString());

		foreach (T next in Enum.GetValues(typeof(T)))
		{
			if (GUILayout.Button(next.ToString(), GUILayout.MinHeight(minButtonHeight))) { current = next; }
		}

		GUILayout.EndHorizontal();

		return current;
	}

	private void OnGUI()
	{
		if (loadOperation != null)
		{
			GUI.Label(new Rect(Screen.width * 0.45f, Screen.height * 0.4f, 500, 50), "Loading...");

			var rect = new Rect(Screen.width * 0.25f, Screen.height * 0.45f, Screen.width * 0.5f, Screen.height * 0.1f);
			// Progress 0.5 draws "50%" in the full box, with a second box at half its width on
			// top.
			GUI.Box(rect, Mathf.RoundToInt(loadOperation.progress * 100) + "%");
			rect.width *= loadOperation.progress;
			GUI.Box(rect, string.Empty);
			
			return;
		}
		else
		{
			GUILayout.BeginArea(new Rect(Screen.width * 0.25f, Screen.height * 0.25f, Screen.width * 0.5f, Screen.height * 0.5f));

			if (currentMenu != null) currentMenu();

			GUILayout.EndArea();
		}
	}

    private void LoadLevel(string sceneName)
    {
        loadOperation = Application.LoadLevelAsync(sceneName);
    }

    private void ConnectingMenu()
    {
        GUILayout.Label("Connection state:" + Multiplayer.connectionState + " Player state: " + Multiplayer.player.state);


        foreach (MultiplayerPlayer player in Multiplayer.players)
        {
            GUILayout.Label(player.playerIndex + " : " + player.name + " = " + player.state);
        }

        // Loads the level once connected as host, or as a client once the host player reports
        // Connected. The load sets loadOperation, so later GUI passes stop before reaching this
        // menu and the load starts only once.
        if (Multiplayer.isConnected && (Multiplayer.isHost || Multiplayer.hostPlayer.state == MultiplayerPlayer.ConnectionState.Connected))
        {
            LoadLevel("D1M2");
        }

        if (GUILayout.Button("Disconnect", GUILayout.MinHeight(minButtonHeight)))
        {
            Multiplayer.Disconnect();
            currentMenu = LobbyMenu;
        }

        // Hack. :(
        if (Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected)
        {
            currentMenu = LobbyMenu;
        }
    }


	private void UnityMenu()
	{
        if (GUILayout.Button("Start Server", GUILayout.MinHeight(minButtonHeight)))
        {
            GameSession.instance.numLocalPlayers = 1;
            GameSession.instance.connectivity = GameSession.Connectivity.Online;
            currentMenu = ConnectingMenu;

            unityBackend.StartServer();
            MasterServer.RegisterHost(gameType, gameName);
        }



        HostData[] hostData = MasterServer.PollHostList();
        foreach (HostData host in hostData)
        {
            // The button is drawn for every host, but a click joins only when the host is not
            // full.
            if (GUILayout.Button(host.gameName + " - " + host.connectedPlayers + " / " + host.playerLimit, GUILayout.MinHeight(minButtonHeight))
                && host.connectedPlayers < host.playerLimit)
            {
                GameSession.instance.numLocalPlayers = 1;
                GameSession.instance.connectivity = GameSession.Connectivity.Online;
                unityBackend.Connect(host);
                currentMenu = ConnectingMenu;
            }
        }

        if (GUILayout.Button("Refresh game list", GUILayout.MinHeight(minButtonHeight)))
        {
            MasterServer.RequestHostList(gameType);
        }

        if (GUILayout.Button("Back", GUILayout.MinHeight(minButtonHeight)))
        {
            currentMenu = LobbyMenu;
        }
	}

    private void GameCenterMenu()
    {
        if (GUILayout.Button("Find Match", GUILayout.MinHeight(minButtonHeight)))
        {
            GameSession.instance.connectivity = GameSession.Connectivity.Online;
            GameSession.instance.numLocalPlayers = 1;
            GameSession.instance.gameMode = GameSession.GameMode.Multiplayer;
            // The two match buttons differ only in the final flag passed to FindMatch.
            gameCenterBackend.FindMatch(2, 4, false);
            currentMenu = ConnectingMenu;
        }

        if (GUILayout.Button("Find Match With Matchmaker", GUILayout.MinHeight(minButtonHeight)))
        {
            GameSession.instance.connectivity = GameSession.Connectivity.Online;
            GameSession.instance.numLocalPlayers = 1;
            GameSession.instance.gameMode = GameSession.GameMode.Multiplayer;
            gameCenterBackend.FindMatch(2, 4, true);
            currentMenu = ConnectingMenu;
        }

        if (GUILayout.Button("Back", GUILayout.MinHeight(minButtonHeight)))
        {
            currentMenu = LobbyMenu;
        }
    }

	private void LobbyMenu()
	{
		if (GUILayout.Button("Unity backend", GUILayout.MinHeight(minButtonHeight)))
		{
			Multiplayer.SwitchBackend(unityBackend);

			currentMenu = UnityMenu;
		}

        if (GUILayout.Button("Advanced stuff", GUILayout.MinHeight(minButtonHeight)))
        {
            currentMenu = AdvancedMenu;
        }
    }

	private void AdvancedMenu()
	{
		if (GUILayout.Button("Go back", GUILayout.MinHeight(minButtonHeight))) currentMenu = LobbyMenu;

		// Each enum picker writes its result straight back to GameSession on every GUI pass.
		GameSession.instance.gameMode = SelectEnum("Game Mode", GameSession.instance.gameMode);
		GameSession.instance.connectivity = SelectEnum("Connectivity", GameSession.instance.connectivity);
		GameSession.instance.difficulty = SelectEnum("Difficulty", GameSession.instance.difficulty);

		GUILayout.BeginHorizontal();

		GUILayout.Label("Number of players: " + GameSession.instance.numLocalPlayers);
		for (int i = 1; i <= 4; ++i)
		{
			if (GUILayout.Button(i.ToString(), GUILayout.MinHeight(minButtonHeight))) GameSession.instance.numLocalPlayers = i;
		}

		GUILayout.EndHorizontal();

		// LAN

		GUILayout.BeginHorizontal();

		GUILayout.Label("Debug IP:");
		// TextField returns the edited text each pass, so it must be stored back for edits to
		// persist.
		debugIP = GUILayout.TextField(debugIP, GUILayout.MinHeight(minButtonHeight));

		if (GUILayout.Button("Connect"))
		{
			Multiplayer.SwitchBackend(unityBackend);

			GameSession.instance.connectivity = GameSession.Connectivity.LAN;
			unityBackend.Connect(debugIP);
			currentMenu = ConnectingMenu;
		}

		GUILayout.EndHorizontal();

		// The clicked scene is remembered and loaded only after every scene button has been drawn.
		string scene = null;

		GUILayout.Label("Scene select:");
		foreach (var debugScene in debugScenes)
		{
			if (GUILayout.Button(debugScene, GUILayout.MinHeight(minButtonHeight))) scene = debugScene;
		}

		if (scene != null)
		{
			LoadLevel(scene);
		}
	}

	// Multiplayer events

	private void OnMultiplayerConnected() {

	}
}
