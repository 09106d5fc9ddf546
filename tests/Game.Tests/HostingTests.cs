/*
 * Runs the Unity multiplayer backend over real loopback sockets. The tests cover LAN hosting and
 * search, searches answered by hand-built datagrams, a taken port, automatch through the master
 * server and a connect nobody answers. Backend picks LAN or master-server matchmaking per test.
 * The constructor frees the broadcast port and Dispose clears Multiplayer.backend, so neither one
 * test's socket nor its backend reaches the next. A second class checks that two platform backends
 * refuse sign-in.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class HostingTests : EngineTest
{
	/// <summary>
	/// Both the backend and the hand-built answers carry this game type.
	/// </summary>
	const string GameType = "NEON_SHADOW_1.1";

	public HostingTests()
	{
		Net.FreeBroadcastPort();
	}

	public override void Dispose()
	{
		Multiplayer.backend = null;
		base.Dispose();
	}

	static UnityMultiplayerBackend Backend(bool lan)
	{
		UnityMultiplayerBackend backend = Net.Backend();
		backend.matchmakerServerGameType = GameType;
		// The two matchmaker flags are set opposite, so each test uses exactly one of them.
		backend.useLANMatchmaker = lan;
		backend.useMasterServer = !lan;
		Multiplayer.SwitchBackend(backend);
		return backend;
	}

	[Fact]
	public void AHostRegisteredOnTheLanIsFoundByASearchOverLoopbackUdp()
	{
		UnityMultiplayerBackend backend = Backend(true);
		backend.StartServer();
		Assert.True(EngineHost.RunUntil(() => Multiplayer.isHost, 5));

		backend.RequestHostList();
		// The search gets up to 300 frames for the host to appear.
		Assert.True(EngineHost.RunUntil(() => backend.PollHostList().Length > 0, 300));
		HostData host = backend.PollHostList()[0];
		// The host reports loopback, the server's port and guid, one connected player and the
		// backend's player limit.
		Assert.Equal((GameType, "127.0.0.1", backend.serverPort, Network.player.guid, 1, backend.playerLimit),
			(host.gameType, host.ip[0], host.port, host.guid, host.connectedPlayers, host.playerLimit));
	}

	[Fact]
	public void ALanSearchKeepsEveryHostThatAnswers()
	{
		UnityMultiplayerBackend backend = Backend(true);
		using (var listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		using (var second = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			// Two hosts answer each request: one from the broadcast port, one from another port.
			listener.Bind(new IPEndPoint(IPAddress.Loopback, UnityLANMatchmaker.broadcastPort));
			second.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			backend.RequestHostList();
			var buffer = new byte[1024];
			for (int frame = 0; frame < 330; frame++)
			{
				while (listener.Available > 0)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					listener.ReceiveFrom(buffer, ref from);
					// Both replies go to the requester's address, the second from another port, so
					// the search has to keep answers from more than one sender.
					listener.SendTo(Answer("First", "100"), from);
					second.SendTo(Answer("Second", "200"), from);
				}
				EngineHost.Frame();
			}
		}

		HostData[] hosts = backend.PollHostList();
		Assert.Equal(new[] { "100", "200" }, hosts.Select(h => h.guid).OrderBy(g => g));
	}

	/// <summary>
	/// Builds an answer of ten fields joined by character 0x7F, with the port eighth and the guid
	/// ninth.
	/// </summary>
	static byte[] Answer(string name, string guid, string port = "5001")
	{
		return Encoding.UTF8.GetBytes(string.Join(((char)0x7F).ToString(), GameType, name, "", "False", "1", "4", "127.0.0.1", port, guid, "False"));
	}

	[Fact]
	public void ASearchEndedByAnAnswerItCannotReadLetsTheNextSearchRun()
	{
		UnityMultiplayerBackend backend = Backend(true);
		using (var listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			listener.Bind(new IPEndPoint(IPAddress.Loopback, UnityLANMatchmaker.broadcastPort));
			backend.RequestHostList();
			var buffer = new byte[1024];
			for (int frame = 0; frame < 300; frame++)
			{
				while (listener.Available > 0)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					listener.ReceiveFrom(buffer, ref from);
					// Before frame 120 the port field is "none", which the matchmaker cannot read,
					// so those answers end the first search; later answers carry 5001.
					listener.SendTo(Answer("Host", "100", frame < 120 ? "none" : "5001"), from);
				}
				// A second request at frame 120 must start a fresh search even though the first
				// ended on an unreadable answer.
				if (frame == 120) backend.RequestHostList();
				EngineHost.Frame();
			}
		}

		// A single host, guid 100, comes from the answers with a readable port.
		Assert.Equal("100", Assert.Single(backend.PollHostList()).guid);
	}

	[Fact]
	public void HostingOnTheLanWithItsPortTakenEndsInNetworkUnavailable()
	{
		var probe = new GameObject("Probe").AddComponent<NetProbe>();
		UnityMultiplayerBackend backend = Backend(true);
		using (var other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			// Another socket holds the broadcast port while the LAN host starts.
			other.Bind(new IPEndPoint(IPAddress.Loopback, UnityLANMatchmaker.broadcastPort));
			backend.StartServer();
			Frames(2);
		}
		Assert.Equal(Multiplayer.ConnectionState.Disconnected, Multiplayer.connectionState);
		Assert.False(Network.isServer);
		// NetProbe's last event is the disconnect with NetworkUnavailable.
		Assert.Equal("disconnected NetworkUnavailable", probe.heard.Last());
	}

	[Fact]
	public void AutomatchWithNoHostToJoinHostsAndRegistersWithTheMasterServer()
	{
		UnityMultiplayerBackend backend = Backend(false);
		backend.FindMatch();
		// With nothing to join, FindMatch ends with this machine hosting within 10 frames.
		Assert.True(EngineHost.RunUntil(() => Multiplayer.isHost, 10));
		Assert.Equal("127.0.0.1", MasterServer.ipAddress);

		MasterServer.RequestHostList(GameType);
		EngineHost.Frame();
		// The master server then lists exactly one host, this player's.
		Assert.Equal(Network.player.guid, Assert.Single(MasterServer.PollHostList()).guid);
	}

	[Fact]
	public void AConnectionNobodyAnswersEndsInFailedToConnect()
	{
		var probe = new GameObject("Probe").AddComponent<NetProbe>();
		UnityMultiplayerBackend backend = Backend(true);
		backend.Connect("127.0.0.1");
		// The state is Connecting at once, and after one frame with no answer it drops to
		// Disconnected with FailedToConnect.
		Assert.Equal(Multiplayer.ConnectionState.Connecting, Multiplayer.connectionState);

		EngineHost.Frame();
		Assert.Equal(Multiplayer.ConnectionState.Disconnected, Multiplayer.connectionState);
		Assert.Equal(new[] { "disconnected FailedToConnect" }, probe.heard);
	}
}

/// <summary>
/// Both platform backends refuse sign-in here, so each FindMatch reports FailedToAuthenticate.
/// </summary>
public class SignInTests : EngineTest
{
	public override void Dispose()
	{
		Multiplayer.backend = null;
		base.Dispose();
	}

	[Fact]
	public void GameCenterAndGooglePlayRefuseSignInSoAMatchSearchEndsInFailedToAuthenticate()
	{
		var probe = new GameObject("Probe").AddComponent<NetProbe>();
		new GameObject("Multiplayer").AddComponent<Multiplayer>();
		var gameCenter = new GameObject("GameCenter").AddComponent<GameCenterMultiplayerBackend>();
		var googlePlay = new GameObject("GooglePlay").AddComponent<GPGSMultiplayerBackend>();

		Multiplayer.SwitchBackend(gameCenter);
		gameCenter.FindMatch(2, 4, false);
		Multiplayer.SwitchBackend(googlePlay);
		googlePlay.FindMatch(2, 4, true);
		// signedIn starts null, so the assertion shows the callback ran with false rather than
		// never running.
		bool? signedIn = null;
		googlePlay.SignIn(ok => signedIn = ok);

		Assert.Equal(new[] { "disconnected FailedToAuthenticate", "disconnected FailedToAuthenticate" }, probe.heard);
		Assert.False(signedIn);
		Assert.False(googlePlay.isSignedIn);
		// The first backend stays Disconnected after its failed search.
		Assert.Equal(Multiplayer.ConnectionState.Disconnected, gameCenter.connectionState);
	}
}
