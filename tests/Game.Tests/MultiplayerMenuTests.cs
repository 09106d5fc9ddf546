/*
 * Tests for the multiplayer menus. Each test drives a LobbyRig: it shows menus, taps elements and
 * waits a bounded number of frames with EngineHost.RunUntil. The Net helpers turn a remote
 * player's RPCs into packets and deliver them through the rig's backend as if that player sent
 * them. The tests cover voting for a mode and then a map, offline match setup, saving
 * customisation, LAN discovery over a real loopback UDP socket, host session details and a refused
 * sign-in.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class MultiplayerMenuTests : EngineTest
{
	/// <summary>
	/// xUnit builds a new test class instance for each test, so every test starts with its own rig.
	/// </summary>
	readonly LobbyRig rig;

	public MultiplayerMenuTests()
	{
		rig = new LobbyRig();
	}

	public override void Dispose()
	{
		// Multiplayer.backend is static, so it is cleared here to keep one test's backend from
		// reaching the next test.
		Multiplayer.backend = null;
		base.Dispose();
	}

	static void RemoteVote(LobbyRig rig, MultiplayerPlayer remote, int option)
	{
		GameObject voting = MultiplayerVotingSystem.instance.gameObject;
		// The packet targets the voting system's view and arrives as if from player index 1, the
		// index HostAndJoin gives the remote.
		Net.Deliver(rig.backend, 1, Net.RpcPacket(voting, LobbyRig.VotingViewID, "OnRemoteVote", remote, option));
	}

	/// <summary>Hosts from the LAN menu; the host goes to the vote at once and a remote player joins it.</summary>
	MultiplayerPlayer HostAndJoin()
	{
		rig.Start();
		Assert.True(rig.Show("Lan"));
		rig.Tap("Host");
		Assert.True(rig.Await("VotingMenu"));
		Assert.True(Multiplayer.isHost);
		// The host holds index 0, so the joining remote is expected at index 1.
		return Net.Join(rig.backend, 1);
	}

	[Fact]
	public void TheVoteTakesTheModeThenTheMapVotedForAndStartsThatMatch()
	{
		MultiplayerPlayer remote = HostAndJoin();
		MultiplayerVotingSystem votes = MultiplayerVotingSystem.instance;
		// Option slot 1 maps through GetVotingOptions into the game mode table; its localised name
		// must be the MapName1 label.
		GameModeMetadata.GameModeDetails option = GameModeMetadata.instance.gameModes[votes.GetVotingOptions()[1]];
		GameSession.MultiplayerMode mode = option.mode;
		Assert.Equal(Language.Get(option.nameTag), rig.Live<SpriteText>("MapName1").Text);
		rig.Tap("Map1");
		RemoteVote(rig, remote, 0);
		// The remote votes twice, 0 and then 1, and the test expects option 1's mode to win.
		RemoteVote(rig, remote, 1);
		Assert.True(votes.allVotesCasted);
		Assert.True(EngineHost.RunUntil(() => votes.isMapPoll, 200));
		Assert.Equal(mode, GameSession.instance.multiplayerMode);

		// The options are read again after the map poll opens, so slot 1 now indexes the
		// multiplayer map list.
		string map = LevelMetadata.instance.multiplayerMaps[votes.GetVotingOptions()[1]].sceneName;
		rig.Tap("Map1");
		RemoteVote(rig, remote, 1);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == map, 400));
		Assert.Equal((GameSession.GameMode.Multiplayer, mode, GameSession.Connectivity.LAN, map),
			(GameSession.instance.gameMode, GameSession.instance.multiplayerMode, GameSession.instance.connectivity, GameSession.instance.votedMap));
	}

	[Fact]
	public void ATiedVoteGoesToOneOfTheTiedOptionsAndTheVotingMenuTicksEachVote()
	{
		MultiplayerPlayer remote = HostAndJoin();
		MultiplayerVotingSystem votes = MultiplayerVotingSystem.instance;
		int[] tied = { votes.GetVotingOptions()[0], votes.GetVotingOptions()[2] };
		int? result = null;
		// The poll's result is captured here so RunUntil can wait for the tie to close.
		votes.onVotingResults += r => result = r;
		// The locked game takes no vote for the side options until a player who unlocked it joins.
		rig.Tap("Map0");
		Assert.False(votes.myVoteCasted);
		// Once the remote reports the full game through the session view, the host's tap on Map0
		// is counted.
		Net.Deliver(rig.backend, 1, Net.RpcPacket(GameSession.instance.gameObject, LobbyRig.SessionViewID, "OnRemoteFullGameSet", remote, true));
		rig.Tap("Map0");
		RemoteVote(rig, remote, 2);
		// Each counted vote adds one child under that option's tick holder.
		Assert.Equal(1, rig.Live<Transform>("Ticks0").childCount);
		Assert.Equal(1, rig.Live<Transform>("Ticks2").childCount);

		// An out-of-range vote is refused; the poll then closes on the tie.
		RemoteVote(rig, remote, 7);
		Assert.Equal(2, votes.GetVotes()[1]);
		Assert.True(EngineHost.RunUntil(() => result != null, 200));
		// A tie resolves to either tied option, so the result is checked against both.
		Assert.Contains(result.Value, tied);

		// Closed and opened again, the menu takes each new set of options once.
		Assert.True(rig.Show("Pause"));
		Assert.True(rig.Show("VotingMenu"));
		// The private delegate is read by reflection; a single invocation shows that reopening the
		// menu did not subscribe a second time.
		Assert.Single(PrefabFields.Get<System.Action<System.Collections.Generic.List<int>>>(votes, "onVotingOptionsSet").GetInvocationList());
	}

	[Theory]
	[InlineData("_botmatchMapMenu", 1, 3)]
	[InlineData("_splitscreenDeathmatchMenu", 4, 0)]
	public void BotmatchAndSplitScreenDeathmatchSetTheSessionUpAndLoadTheMap(string menu, int localPlayers, int bots)
	{
		// The shipped build is an OUYA build: its split screen takes the menu's player count.
		const string map = "Arena1";
		rig.Start();
		// Both rows set the player count to 4. The botmatch row expects 1 local player and 3 bots,
		// and the split-screen row expects 4 local players and no bots.
		rig.Live<MenuElement>(menu + "Players").intValue = 4;
		Assert.True(rig.Show(menu));
		rig.Tap(menu + "Start");
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == map, 300));
		GameSession session = GameSession.instance;
		// Both rows expect a frag limit of 15, and isBotmatch is expected only when there are
		// bots.
		Assert.Equal((GameSession.Connectivity.Offline, localPlayers, bots, 15, bots > 0), (session.connectivity, session.numLocalPlayers, session.numBots, session.fragLimit, GameSession.isBotmatch));
	}

	[Fact]
	public void TheCharacterNameAndColoursAreSavedOnLeavingTheCustomiseMenu()
	{
		var title = new GameObject("Title");
		// The object stays inactive so the field is set before TitleMenu's Awake runs on
		// activation.
		title.SetActive(false);
		var model = LobbyRig.Element<MeshRenderer>(title.transform, "Player");
		model.sharedMaterial = new Material((Shader)null);
		PrefabFields.Set(title.AddComponent<TitleMenu>(), "player1MaterialHolder", model.gameObject);
		// A disabled component still gets Awake when its object activates, but it gets no Start or
		// Update.
		title.GetComponent<TitleMenu>().enabled = false;
		title.SetActive(true);
		rig.Start();
		Assert.True(rig.Show("Customize"));
		int at = 0;
		rig.Live<UITextField>("Name").SetInputText("Zed", ref at);
		rig.Live<MenuElement>("primarySliderElement").intValue = 77;
		// Leaving Customize for Pause is the step that must save the name and colour.
		Assert.True(rig.Show("Pause"));

		Assert.Equal("Zed", Multiplayer.player.name);
		GlobalSaveData saved = Framework.SaveSystem.LoadGameData<GlobalSaveData>(59);
		Assert.Equal(("Zed", 77), (saved.playerName, saved.primaryColourHue));
	}

	[Fact]
	public void TheLanMenuListsAFoundHostAndATapJoinsItOrSaysWhyNot()
	{
		rig.Start();
		using (var host = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			// Binding to loopback on the matchmaker's broadcast port lets this socket receive the
			// menu's search datagrams. The using block closes the socket before the tap.
			host.Bind(new IPEndPoint(IPAddress.Loopback, UnityLANMatchmaker.broadcastPort));
			Assert.True(rig.Show("JoinLan"));
			var buffer = new byte[1024];
			// The answer's fields are joined by the 0x7F character.
			byte[] answer = Encoding.UTF8.GetBytes(string.Join(((char)0x7F).ToString(), "NEON_SHADOW_1.1", "NEON_SHADOW", "", "False", "1", "4", "127.0.0.1", "5002", "77", "False"));
			Assert.True(EngineHost.RunUntil(() =>
			{
				// Every datagram waiting this frame is drained and answered at its sender's
				// endpoint, until the list shows one game.
				while (host.Available > 0)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					host.ReceiveFrom(buffer, ref from);
					host.SendTo(answer, from);
				}
				return rig.Live<UIScrollList>("Games").Count == 1;
			}, 300));
		}
		IUIListObject game = rig.Live<UIScrollList>("Games").GetItem(0);
		Assert.Equal("127.0.0.1", game.Text);
		Assert.Contains(game.gameObject.GetComponentsInChildren<SpriteText>(), t => t.Text == "1/4 players");

		var tap = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
		// A synthetic TAP event goes straight to the list item.
		game.OnInput(ref tap);
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_MULTIPLAYER_CONNECTING"), rig.dialogText);
		// Nobody answers at the host's address, so the connection fails and the dialog says so.
		Assert.True(EngineHost.RunUntil(() => rig.dialogText == Language.Get("UI_ERROR_FAILEDTOCONNECT"), 120));
	}

	[Fact]
	public void TheHostsSessionDetailsStartItsMapAndAnOtherVersionIsRefused()
	{
		// The menu scene loaded again, after sign-in was asked for: invites stay off on this build.
		MultiplayMenuController._askedToSignInYet = true;
		rig.Start();
		Assert.True(rig.Show("Online"));
		Assert.False(rig.Live<MenuElement>("inviteFriends").gameObject.activeSelf);
		GameObject session = GameSession.instance.gameObject;
		// Switching to the rig's backend lets the delivered response reach the session.
		Multiplayer.SwitchBackend(rig.backend);
		// This response comes from player 0 with version "1.2", which must raise the version
		// mismatch dialog.
		Net.Deliver(rig.backend, 0, Net.RpcPacket(session, LobbyRig.SessionViewID, "OnSessionDetailsRequestResponse", 2, 0, 20, "Arena2", "1.2"));
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_ERROR_VERSION_MISMATCH"), rig.dialogText);

		// This response differs in its second argument and its version. The test expects it to
		// load Arena2 with the Mutant mode and a frag limit of 20.
		Net.Deliver(rig.backend, 0, Net.RpcPacket(session, LobbyRig.SessionViewID, "OnSessionDetailsRequestResponse", 2, 2, 20, "Arena2", "1.1"));
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Arena2", 300));
		Assert.Equal((GameSession.MultiplayerMode.Mutant, 20), (GameSession.instance.multiplayerMode, GameSession.instance.fragLimit));
	}

	[Fact]
	public void ARefusedGameCenterSignInIsShownAsASignInError()
	{
		var gameCenter = new GameObject("GameCenter").AddComponent<GameCenterMultiplayerBackend>();
		rig.Start();
		Assert.True(rig.Show("Online"));
		Multiplayer.SwitchBackend(gameCenter);
		// FindMatch must start sign-in, and its refusal must surface as the authenticate error
		// dialog.
		gameCenter.FindMatch();
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_ERROR_FAILEDTOAUTHENTICATE"), rig.dialogText);
	}
}
