/*
 * Drives the debug menus through the engine host. Each test builds the scene objects a menu needs,
 * runs frames, clicks drawn buttons by label and checks what changed in quality, session,
 * networking or the loaded scene. Backend assembles a Unity multiplayer backend whose two channel
 * prefabs are set through PrefabFields. Dispose clears Multiplayer.backend before the base reset,
 * so no backend reaches the next test.
 */
using UnityEngine;
using Xunit;

public class DebugToolTests : EngineTest
{
	/// <summary>The Unity backend as its scene object holds it, with its two channel prefabs and the
	/// master server the build names.</summary>
	static UnityMultiplayerBackend Backend()
	{
		var go = new GameObject("Multiplayer");
		go.AddComponent<Multiplayer>();
		go.AddComponent<NetworkView>();
		var backend = go.AddComponent<UnityMultiplayerBackend>();
		// Each name is both the backend's private field and the prefab's name, so one loop wires
		// both channels.
		foreach (string channel in new[] { "_reliableChannelPrefab", "_unreliableChannelPrefab" })
		{
			var prefab = EngineHost.NewPrefab(channel);
			prefab.AddComponent<NetworkView>();
			PrefabFields.Set(backend, channel, prefab.AddComponent<UnityMultiplayerChannel>());
		}
		return backend;
	}

	public override void Dispose()
	{
		Multiplayer.backend = null;
		base.Dispose();
	}

	static bool Drawn(string text)
	{
		return EngineHost.drawnGUI.Contains(text);
	}

	/// <summary>
	/// The label is asserted as drawn first, so a failing test names the missing button; two frames
	/// then run before the caller checks the result.
	/// </summary>
	static void Click(string label)
	{
		Assert.True(Drawn(label), label + " is not drawn");
		EngineHost.ClickGUIButton(label);
		Frames(2);
	}

	[Fact]
	public void TheDebugMenuAsksTheDebugServerHereSetsQualityPlayersAndLoadsAScene()
	{
		new GameObject("GameSession").AddComponent<GameSession>();
		var menu = new GameObject("DebugMenu").AddComponent<DebugMenu>();
		PrefabFields.Set(menu, "_sceneNames", new[] { "D1M1" });
		// The list request is a real one, to this machine, and nothing answers it.
		Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(10); return Drawn("Refresh network scenes"); }, 500));
		Assert.StartsWith("http://127.0.0.1/", PrefabFields.Get<string>(menu, "_listPath"));

		Click("Medium");
		// The Medium button sets quality level 2.
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		// One click on "+" raises the local players to 2 and switches the mode to Coop.
		Click("+");
		Assert.Equal(2, GameSession.instance.numLocalPlayers);
		Assert.Equal(GameSession.GameMode.Coop, GameSession.instance.gameMode);
		// Down to "+" and confirm it; the engine sends OnGUI again for the frame's next GUI event.
		for (int i = 0; i < 10; i++)
		{
			// Alternating press and release over ten frames gives five separate key-down edges.
			Input.SetKey(KeyCode.DownArrow, i % 2 == 0);
			Frames(1);
		}
		Input.SetKey(KeyCode.Return, true);
		Frames(1);
		menu.SendMessage("OnGUI");
		Input.SetKey(KeyCode.Return, false);
		// The keyboard-confirmed "+" raises the local players from 2 to 3.
		Assert.Equal(3, GameSession.instance.numLocalPlayers);

		Click("D1M1");
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "D1M1", 5));
	}

	[Fact]
	public void TheDebugSessionMenuUsesTheMasterServerHereAndStartsAServerGame()
	{
		// The session menu needs a backend, a save manager and a GameSession that a
		// MultiplayerView observes.
		Backend();
		new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
		var session = new GameObject("GameSession");
		var view = session.AddComponent<MultiplayerView>();
		view.observed = session.AddComponent<GameSession>();
		new GameObject("DebugSessionMenu").AddComponent<DebugSessionMenu>();
		Frames(1);
		// After one frame the menu has pointed both the master server and the NAT facilitator at
		// the build's address.
		Assert.Equal("127.0.0.1", MasterServer.ipAddress);
		Assert.Equal("127.0.0.1", Network.natFacilitatorIP);

		Click("Unity backend");
		Click("Start Server");
		Assert.Equal(GameSession.Connectivity.Online, GameSession.instance.connectivity);
		// Starting the server sets the session online, then loads D1M2 within 60 frames with this
		// machine as host.
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "D1M2", 60));
		Assert.True(Multiplayer.isHost);
	}

	[Fact]
	public void TheTestMenuStartsAServerAndAnRPCToAllComesBack()
	{
		Backend().useMasterServer = true;
		var menu = new GameObject("TestMenu");
		menu.AddComponent<MultiplayerView>().observed = menu.AddComponent<TestMenu>();
		Frames(1);
		Assert.Equal("127.0.0.1", MasterServer.ipAddress);
		Assert.Equal("127.0.0.1", Network.natFacilitatorIP);

		// In LAN mode the menu polls the matchmaker's list before any LAN search has woken it.
		Click("Using Master Server");
		Assert.True(Drawn("Refresh") && Drawn("Exit"));

		Click("Start Server");
		// Each stage of server start, join and spawn gets up to 60 frames to appear.
		Assert.True(EngineHost.RunUntil(() => Drawn("Send join request"), 60));
		Click("Send join request");
		Assert.True(EngineHost.RunUntil(() => Drawn("Spawn test object"), 60));
		Click("Send RPC to All");
		// The drawn line starts with the RPC's message and 50, so the call sent to all came back
		// to this host.
		Assert.Contains(EngineHost.drawnGUI, t => t.StartsWith("Received an RPC! Message to all | 50 |"));
	}

	[Fact]
	public void TheDebugDisplayShowsThePlatformGamepadsAndHeldButtons()
	{
		new GameObject("DebugDisplay").AddComponent<DebugDisplay>();
		Input.SetJoystickNames("OUYA Game Controller");
		Input.SetKey(KeyCode.Joystick1Button3, true);
		Frames(1);

		Assert.Contains("Platform: OUYA", EngineHost.drawnGUI);
		// Only the start of the line is checked; the type shown after the name is not pinned here.
		Assert.Contains(EngineHost.drawnGUI, t => t.StartsWith("Gamepad  0: OUYA Game Controller - Type: "));
		Assert.Contains("Button 3", EngineHost.drawnGUI);
	}
}
