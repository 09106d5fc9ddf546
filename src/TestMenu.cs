/*
 * Draws an immediate-mode test screen for the Multiplayer layer. Start selects the Unity backend,
 * sets its addresses from BuildPrefs and requests the host list. OnGUI redraws every frame
 * according to the connection state. When connected, it lists players with per-player and
 * broadcast RPC buttons, plus join, spawn and disconnect actions. While connecting, it offers only
 * disconnect. When disconnected, it offers backend switching and the controls of the current
 * backend. RPCTest handles the test RPC and prepends it to the log drawn at the bottom.
 */
using UnityEngine;

public class TestMenu : MonoBehaviour
{
	public float minButtonHeight
	{
		// Buttons are at least 7.5% of the screen height, for example 81 px on a 1080 px screen.
		get { return Screen.height * 0.075f; }
	}

	[SerializeField]
	private GameObject _testObjectPrefab;

	public string clientAddress = "127.0.0.1";

	private string log = string.Empty;

	// Use this for initialization
	void Start ()
	{
		// Switch to Unity multiplayer, and initially request a list of Unity servers.
		Multiplayer.SwitchBackend(FindObjectOfType(typeof(UnityMultiplayerBackend)) as IMultiplayerBackend);
		UnityMultiplayerBackend backend = Multiplayer.backend as UnityMultiplayerBackend;
		// The master server and the facilitator share one host, as the multiplayer menu sets them.
		backend.masterServerAddress = BuildPrefs.GetString("masterServerAddress", backend.masterServerAddress);
		// Both addresses fall back to the backend's own current values when the preference is
		// absent.
		backend.facilitatorAddress = BuildPrefs.GetString("masterServerAddress", backend.facilitatorAddress);
		backend.RequestHostList();

		// Turn on host migration for this demo.
		Multiplayer.allowHostMigration = true;
	}

	void OnGUI()
	{
		GUILayout.Label(Multiplayer.connectionState.ToString());
		if (Multiplayer.isConnected)
		{
			foreach(MultiplayerPlayer player in Multiplayer.players)
			{
				GUILayout.BeginHorizontal();
				// Produces, for example, "1 : name (Connected) [Host] <-- Me" for the local player
				// when it is also the host.
				GUILayout.Label(player.playerIndex + " : " + player.name + " (" + player.state + ")" + (player == Multiplayer.hostPlayer ? " [Host]" : string.Empty) + (player == Multiplayer.player ? " <-- Me" : string.Empty));
				if (GUILayout.Button("Send RPC", GUILayout.MinHeight(minButtonHeight)))
				{
					// Arguments follow RPCTest's parameter order: string, int, Vector3, float,
					// char.
					GetComponent<MultiplayerView>().RPC("RPCTest", player, "Message to player " + player.playerIndex, 50, new Vector3(0.5f, 1.0f, 0.5f), 25.0f, 'j');
				}
				GUILayout.EndHorizontal();
			}

			if (GUILayout.Button("Send RPC to All", GUILayout.MinHeight(minButtonHeight)))
			{
				GetComponent<MultiplayerView>().RPC("RPCTest", RPCMode.All, "Message to all", 50, new Vector3(0.5f, 1.0f, 0.5f), 25.0f, 'j');
			}

			if (GUILayout.Button("Send RPC to Others", GUILayout.MinHeight(minButtonHeight)))
			{
				GetComponent<MultiplayerView>().RPC("RPCTest", RPCMode.Others, "Message to others", 50, new Vector3(0.5f, 1.0f, 0.5f), 25.0f, 'j');
			}

			if (GUILayout.Button("Send RPC to Host", GUILayout.MinHeight(minButtonHeight)))
			{
				GetComponent<MultiplayerView>().RPC("RPCTest", RPCMode.Server, "Message to host", 50, new Vector3(0.5f, 1.0f, 0.5f), 25.0f, 'j');
			}

			// A join request is offered only while waiting to join, and spawning only once fully
			// connected.
			if(Multiplayer.player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin)
			{
				if (GUILayout.Button("Send join request", GUILayout.MinHeight(minButtonHeight)))
				{
					Multiplayer.RequestJoin();
				}
			}
			else if(Multiplayer.player.state == MultiplayerPlayer.ConnectionState.Connected)
			{
				if ( GUILayout.Button("Spawn test object", GUILayout.MinHeight(minButtonHeight)) )
				{
					// Spawns at random x and y in the range -5 to 5, at z = 10.
					Multiplayer.NetworkInstantiate(_testObjectPrefab, new Vector3(Random.Range(-5.0f, 5.0f), Random.Range(-5.0f, 5.0f), 10), Quaternion.identity);
				}
			}

			if (GUILayout.Button("Disconnect", GUILayout.MinHeight(minButtonHeight)))
			{
				Multiplayer.Disconnect();
			}
		}
		else if(Multiplayer.connectionState == Multiplayer.ConnectionState.Connecting)
		{
			if (GUILayout.Button("Disconnect", GUILayout.MinHeight(minButtonHeight)))
			{
				Multiplayer.Disconnect();
			}
		}
		else if(Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected) 
		{
			// Covers the middle half of the width and 10% to 90% of the height, for example x
			// 480–1440 and y 108–972 on a 1920×1080 screen.
			GUILayout.BeginArea(new Rect(Screen.width * 0.25f, Screen.height * 0.1f, Screen.width * 0.5f, Screen.height * 0.8f));
			GUILayout.BeginHorizontal();
			GUILayout.Label("Current backend: " + Multiplayer.backend.GetType().ToString());
			// Backends can be switched only from the disconnected state.
			if(GUILayout.Button("Unity", GUILayout.MinHeight(minButtonHeight)))
			{
				Multiplayer.SwitchBackend(FindObjectOfType(typeof(UnityMultiplayerBackend)) as IMultiplayerBackend);
			}
			if(GUILayout.Button("Google Play Game Services", GUILayout.MinHeight(minButtonHeight)))
			{
				Multiplayer.SwitchBackend(FindObjectOfType(typeof(GPGSMultiplayerBackend)) as IMultiplayerBackend);
			}
			GUILayout.EndHorizontal();

			if(Multiplayer.backend is UnityMultiplayerBackend)
			{
				UnityMultiplayerBackend backend = Multiplayer.backend as UnityMultiplayerBackend;
				if(GUILayout.Button("Start Server", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.StartServer();
				}

				// Polled every frame, so the Join buttons follow the latest list that Refresh
				// requested.
				foreach(HostData host in backend.PollHostList())
				{
					if(GUILayout.Button("Join " + host.gameName, GUILayout.MinHeight(minButtonHeight)))
					{
						backend.Connect(host);
					}
				}
				if(GUILayout.Button("Refresh", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.RequestHostList();
				}

				GUILayout.BeginHorizontal();
				if(GUILayout.Button("Connect to IP", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.Connect(clientAddress);
				}
				// TextField returns the edited text, which must be stored back for typing to
				// persist.
				clientAddress = GUILayout.TextField(clientAddress, GUILayout.MinHeight(minButtonHeight));
				GUILayout.EndHorizontal();

				if(GUILayout.Button("Host migration: " + (Multiplayer.allowHostMigration ? "enabled" : "disabled"), GUILayout.MinHeight(minButtonHeight)))
				{
					Multiplayer.allowHostMigration = !Multiplayer.allowHostMigration;
				}

				// These buttons always set the two flags to opposite values, swapping between
				// master server and LAN discovery.
				if(backend.useMasterServer)
				{
					if(GUILayout.Button("Using Master Server", GUILayout.MinHeight(minButtonHeight)))
					{
						backend.useMasterServer = false;
						backend.useLANMatchmaker = true;
					}
				}
				else
				{
					if(GUILayout.Button("Using LAN Matchmaker", GUILayout.MinHeight(minButtonHeight)))
					{
						backend.useMasterServer = true;
						backend.useLANMatchmaker = false;
					}
				}
			}
			else if(Multiplayer.backend is GameCenterMultiplayerBackend)
			{
				GameCenterMultiplayerBackend backend = Multiplayer.backend as GameCenterMultiplayerBackend;
				if(GUILayout.Button("Find match pragmatically", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.FindMatch(2, 4, false);
				}

				if(GUILayout.Button("Find match with matchmaker UI", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.FindMatch(2, 4, true);
				}

				GUILayout.BeginHorizontal();
				GUILayout.Label("Allow further connections: " + backend.searchForExtraPlayers.ToString());
				if(GUILayout.Button("Toggle", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.searchForExtraPlayers = !backend.searchForExtraPlayers;
				}
				GUILayout.EndHorizontal();
			}
			else if(Multiplayer.backend is GPGSMultiplayerBackend)
			{
				GPGSMultiplayerBackend backend = Multiplayer.backend as GPGSMultiplayerBackend;
				if(GUILayout.Button("Sign in", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.SignIn(null);
				}

				if(GUILayout.Button("Find match pragmatically", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.FindMatch(2, 4, false);
				}

				if(GUILayout.Button("Find match with matchmaker UI", GUILayout.MinHeight(minButtonHeight)))
				{
					backend.FindMatch(2, 4, true);
				}
			}
			// Closes the area opened by BeginArea in the disconnected branch.
			GUILayout.EndArea();
		}
			
		// Exit is drawn in every connection state.
		if(GUILayout.Button("Exit", GUILayout.MinHeight(minButtonHeight)))
		{
			Application.Quit();
		}
		
		GUILayout.Label(log);
	}

	private void Log(string message)
	{
		// Prepending puts the newest message at the top of the label.
		log = message + '\n' + log;
	}

	/// <summary>
	/// Target of the "RPCTest" calls above. Its parameters must stay in step with their argument
	/// lists.
	/// </summary>
	[RPC]
	private void RPCTest(string message, int number, Vector3 vector, float val, char c)
	{
		Log("Received an RPC! " + message + " | " + number + " | " + vector + " | " + val + " | " + c);
	}
}
