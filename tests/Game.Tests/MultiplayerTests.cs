using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PrefabFields;

/// <summary>
/// A script on a synced object, as the game's own are: it hears the multiplayer messages, syncs one
/// value and takes two RPCs.
/// </summary>
public class NetProbe : MonoBehaviour
{
	public readonly List<string> heard = new List<string>();
	public int synced;

	void OnMultiplayerConnected() { heard.Add("connected"); }
	void OnMultiplayerPlayerWaitingToJoin(MultiplayerPlayer p) { heard.Add("waiting " + p.playerIndex); }
	void OnMultiplayerPlayerJoined(MultiplayerPlayer p) { heard.Add("joined " + p.playerIndex); }
	void OnMultiplayerPlayerLeft(MultiplayerPlayer p) { heard.Add("left " + p.playerIndex); }
	void OnMultiplayerDisconnected(Multiplayer.Error e) { heard.Add("disconnected " + e); }
	void OnMultiplayerInstantiate(MultiplayerPlayer owner) { heard.Add("spawned by " + owner.playerIndex); }
	void OnSerializeMultiplayerView(MultiplayerBuffer b) { b.Serialize(ref synced); }

	[RPC] void Said(string text) { heard.Add("said " + text); }

	[RPC] void Carried(MultiplayerBuffer extra)
	{
		Vector3 v = Vector3.zero;
		extra.Serialize(ref v);
		heard.Add("carried " + v.y);
	}
}

/// <summary>
/// The engine's part for the peers the stand-in does not have: a remote player connecting, its RPCs
/// arriving with it as sender, and packets encoded as the remote's MultiplayerView encodes them.
/// </summary>
public static class Net
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>A free port for this run's LAN searches, so runs side by side do not meet.</summary>
	public static void FreeBroadcastPort()
	{
		using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			UnityLANMatchmaker.broadcastPort = ((IPEndPoint)probe.LocalEndPoint).Port;
		}
	}

	public static NetworkPlayer Peer(int index)
	{
		object p = new NetworkPlayer();
		typeof(NetworkPlayer).GetField("m_Index", Any).SetValue(p, index);
		return (NetworkPlayer)p;
	}

	/// <summary>Runs an [RPC] method on the scripts of target as the engine does when a peer's RPC arrives.</summary>
	public static void Rpc(Component target, string name, NetworkPlayer sender, params object[] args)
	{
		object info = new NetworkMessageInfo();
		typeof(NetworkMessageInfo).GetProperty("sender").SetValue(info, sender);
		foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
		{
			MethodInfo m = mb.GetType().GetMethod(name, Any);
			if (m == null || !m.IsDefined(typeof(RPC), true)) continue;
			m.Invoke(mb, m.GetParameters().Length > args.Length ? args.Concat(new[] { info }).ToArray() : args);
			return;
		}
		throw new MissingMethodException(name);
	}

	/// <summary>A packet for a view: its id, the RPC flag, the method's index among the object's RPCs, the arguments.</summary>
	public static byte[] RpcPacket(GameObject target, int viewID, string method, params object[] args)
	{
		List<string> rpcs = target.GetComponents<MonoBehaviour>().SelectMany(mb => mb.GetType().GetMethods(Any))
			.Where(m => m.IsDefined(typeof(RPC), true)).Select(m => m.Name).ToList();
		var b = new MultiplayerBuffer();
		bool isRPC = true;
		short index = (short)rpcs.IndexOf(method);
		b.Serialize(ref viewID);
		b.Serialize(ref isRPC);
		b.Serialize(ref index);
		foreach (object a in args)
		{
			switch (a)
			{
				case int i: b.Serialize(ref i); break;
				case bool f: b.Serialize(ref f); break;
				case string s: b.Serialize(ref s); break;
				case Vector3 v: b.Serialize(ref v); break;
				case Quaternion q: b.Serialize(ref q); break;
				case MultiplayerPlayer p: b.Serialize(ref p); break;
				case MultiplayerBuffer m: b.Serialize(ref m); break;
			}
		}
		return b.data;
	}

	/// <summary>A reliable packet from a remote player, as its backend sends it to this one.</summary>
	public static void Deliver(UnityMultiplayerBackend backend, int from, byte[] packet)
	{
		Rpc(backend, "OnReliablePacket", Peer(from), 1 << Multiplayer.player.playerIndex, packet);
	}

	public static UnityMultiplayerChannel ChannelPrefab(string name, NetworkStateSynchronization sync)
	{
		GameObject prefab = EngineHost.NewPrefab(name);
		prefab.AddComponent<NetworkView>().stateSynchronization = sync;
		return prefab.AddComponent<UnityMultiplayerChannel>();
	}

	/// <summary>The Multiplayer object and the Unity backend with its channel prefabs, as the first scene holds them.</summary>
	public static UnityMultiplayerBackend Backend()
	{
		new GameObject("Multiplayer").AddComponent<Multiplayer>();
		var go = new GameObject("UnityMultiplayerBackend");
		go.AddComponent<NetworkView>();
		var backend = go.AddComponent<UnityMultiplayerBackend>();
		Set(backend, "_reliableChannelPrefab", ChannelPrefab("ReliableChannel", NetworkStateSynchronization.ReliableDeltaCompressed));
		Set(backend, "_unreliableChannelPrefab", ChannelPrefab("UnreliableChannel", NetworkStateSynchronization.Unreliable));
		backend.masterServerAddress = BuildPrefs.GetString("masterServerAddress", string.Empty);
		backend.facilitatorAddress = backend.masterServerAddress;
		EngineHost.Frame();
		return backend;
	}

	/// <summary>Hosts a match and joins it, as the multiplayer menu does when the host is waiting to join.</summary>
	public static UnityMultiplayerBackend Host()
	{
		UnityMultiplayerBackend backend = Backend();
		Multiplayer.SwitchBackend(backend);
		backend.StartServer();
		Assert.True(EngineHost.RunUntil(() => Multiplayer.isConnected, 5));
		Multiplayer.RequestJoin();
		return backend;
	}

	/// <summary>
	/// A remote player connects, network-instantiates its two channels (their copies arrive here
	/// with its index as group), makes them ready and asks to join.
	/// </summary>
	public static MultiplayerPlayer Join(UnityMultiplayerBackend backend, int expectedIndex)
	{
		NetworkPlayer peer = Peer(expectedIndex);
		backend.SendMessage("OnPlayerConnected", peer);
		foreach (string prefab in new[] { "_reliableChannelPrefab", "_unreliableChannelPrefab" })
		{
			var channel = UnityEngine.Object.Instantiate((UnityMultiplayerChannel)backend.GetType().GetField(prefab, Any).GetValue(backend));
			channel.networkView.group = expectedIndex;
		}
		EngineHost.Frame();
		Rpc(backend, "OnPlayerChannelsReady", peer, peer, "Remote", peer.guid, peer.ipAddress);
		Rpc(backend, "OnPlayerJoined", peer, expectedIndex);
		return Multiplayer.GetPlayerFromIndex(expectedIndex);
	}
}

public class MultiplayerTests : EngineTest
{
	public override void Dispose()
	{
		Multiplayer.backend = null;
		MultiplayerPrefabList.instance.prefabs = new GameObject[0];
		base.Dispose();
	}

	[Fact]
	public void AHostTakesInARemotePlayerRoutesItsPacketsAndDropsItWhenItLeaves()
	{
		var probe = new GameObject("Probe").AddComponent<NetProbe>();
		UnityMultiplayerBackend backend = Net.Host();
		Assert.True(Multiplayer.isHost);
		Assert.Same(Multiplayer.player, Multiplayer.hostPlayer);

		MultiplayerPlayer remote = Net.Join(backend, 1);
		Assert.Equal(new[] { "connected", "waiting 0", "joined 0", "waiting 1", "joined 1" }, probe.heard);
		Assert.Equal(2, Multiplayer.players.Count);
		Assert.Equal("Remote", remote.name);

		// The remote owns a synced object; its state and RPCs reach the copy here.
		var view = probe.gameObject.AddComponent<MultiplayerView>();
		view.observed = probe;
		view.viewID = 7;
		view.owner = remote;
		var state = new MultiplayerBuffer();
		int id = 7, value = 42;
		bool isRPC = false;
		state.Serialize(ref id);
		state.Serialize(ref isRPC);
		state.Serialize(ref value);
		UnityMultiplayerChannel unreliable = UnityEngine.Object.FindObjectsOfType<UnityMultiplayerChannel>().Single(c => c.networkView.group == 1 && c.networkView.stateSynchronization == NetworkStateSynchronization.Unreliable);
		Net.Rpc(unreliable, "OnChannelPacket", Net.Peer(1), 1 << 0, state.data);
		Assert.Equal(42, probe.synced);

		var extra = new MultiplayerBuffer();
		Vector3 up = Vector3.up * 2.5f;
		extra.Serialize(ref up);
		Net.Deliver(backend, 1, Net.RpcPacket(probe.gameObject, 7, "Said", "hi"));
		Net.Deliver(backend, 1, Net.RpcPacket(probe.gameObject, 7, "Carried", extra));
		Assert.Equal(new[] { "said hi", "carried 2.5" }, probe.heard.Skip(5));

		backend.SendMessage("OnPlayerDisconnected", Net.Peer(1));
		Assert.Equal("left 1", probe.heard.Last());
		Assert.Single(Multiplayer.players);
	}

	[Fact]
	public void AnRpcRunsHereOnlyWhenItsTargetsIncludeThisPlayer()
	{
		var probe = new GameObject("Probe").AddComponent<NetProbe>();
		UnityMultiplayerBackend backend = Net.Host();
		MultiplayerPlayer remote = Net.Join(backend, 1);
		var view = probe.gameObject.AddComponent<MultiplayerView>();
		view.observed = probe;
		view.viewID = 8;
		probe.heard.Clear();

		view.RPC("Said", RPCMode.All, "all");
		view.RPC("Said", RPCMode.Others, "others");
		view.RPC("Said", RPCMode.Server, "server");
		view.RPC("Said", remote, "remote");
		view.RPC("Said", Multiplayer.player, "me");
		Assert.Equal(new[] { "said all", "said server", "said me" }, probe.heard);

		// A packet meant for another player is not taken.
		Net.Rpc(backend, "OnReliablePacket", Net.Peer(1), 1 << 2, Net.RpcPacket(probe.gameObject, 8, "Said", "not for me"));
		Assert.Equal(3, probe.heard.Count);
	}

	[Fact]
	public void SyncedObjectsSpawnEverywhereTakeTheirAudienceFromAcksAndGoWithTheirOwner()
	{
		GameObject prefab = EngineHost.NewPrefab("Crate");
		prefab.AddComponent<NetProbe>();
		prefab.AddComponent<MultiplayerView>().observed = prefab.GetComponent<NetProbe>();
		MultiplayerPrefabList.instance.prefabs = new[] { prefab };
		UnityMultiplayerBackend backend = Net.Host();
		MultiplayerPlayer remote = Net.Join(backend, 1);

		GameObject mine = Multiplayer.NetworkInstantiate(prefab, Vector3.one, Quaternion.identity);
		MultiplayerView myView = mine.GetComponent<MultiplayerView>();
		Assert.Same(Multiplayer.player, myView.owner);
		Assert.Same(myView, MultiplayerView.Find(myView.viewID));
		Assert.Equal(0, myView.scopeMask);
		Assert.Equal(new[] { "spawned by 0" }, mine.GetComponent<NetProbe>().heard);

		// The remote acknowledges the copy it made, so state goes to it from now on.
		GameObject manager = MultiplayerObjectManager.instance.gameObject;
		Net.Deliver(backend, 1, Net.RpcPacket(manager, MultiplayerObjectManager.reservedId, "OnMultiplayerInstantiateAck", remote, myView.viewID));
		Assert.Equal(1 << 1, myView.scopeMask);

		// The remote spawns its own object here.
		Net.Deliver(backend, 1, Net.RpcPacket(manager, MultiplayerObjectManager.reservedId, "OnMultiplayerInstantiate", 0, Vector3.up, Quaternion.identity, remote, 1234));
		MultiplayerView theirs = MultiplayerView.Find(1234);
		Assert.Same(remote, theirs.owner);
		Assert.Equal(Vector3.up, theirs.transform.position);
		Assert.False(theirs.isMine);

		// A late joiner is sent both objects, the host's and the remote's, to spawn.
		int caughtUp = 0;
		Application.RegisterLogCallback((text, stack, type) => { if (text == "Sending reliable RPC packet: " + (1 << 2)) caughtUp++; });
		Net.Join(backend, 2);
		Application.RegisterLogCallback(null);
		Assert.Equal(2, caughtUp);

		backend.SendMessage("OnPlayerDisconnected", Net.Peer(1));
		EngineHost.Frame();
		Assert.True(theirs == null);
		Assert.True(mine != null);
		Assert.Equal(0, myView.scopeMask);

		Multiplayer.NetworkDestroy(mine);
		EngineHost.Frame();
		Assert.True(mine == null);
	}

	[Fact]
	public void AGameCenterHostWhoseMatchIsFoundEarlyStillSearchesAndALateJoinerTakesTheFreeIndex()
	{
		new GameObject("Multiplayer").AddComponent<Multiplayer>();
		var gameCenter = new GameObject("GameCenter").AddComponent<GameCenterMultiplayerBackend>();
		Multiplayer.SwitchBackend(gameCenter);
		// The stand-in refuses sign-in and matches; disabled, the backend does not hear that, and the
		// plug-in's events come from here: signed in, a match found with one player still to connect.
		gameCenter.enabled = false;
		gameCenter.FindMatch(2, 4, false);
		gameCenter.SendMessage("OnPlayerAuthenticated");
		gameCenter.enabled = true;
		int searches = 0;
		Application.RegisterLogCallback((text, stack, type) => { if (text.StartsWith("Add players failed")) searches++; });
		gameCenter.SendMessage("OnMatchMakerFoundMatch", 1);
		gameCenter.SendMessage("OnGCPlayerConnected", "2000");
		EngineHost.Frame();
		Application.RegisterLogCallback(null);
		Assert.True(gameCenter.isHost);
		Assert.Equal(1, searches);

		gameCenter.SendMessage("OnGCPlayerConnected", "3000");
		gameCenter.SendMessage("OnGCPlayerDisconnected", "2000");
		gameCenter.SendMessage("OnGCPlayerConnected", "4000");
		Assert.Equal(new[] { 0, 1, 2 }, Multiplayer.players.Select(p => p.playerIndex));
	}

	[Fact]
	public void ABufferReadsBackEveryTypeItWrites()
	{
		new GameObject("Multiplayer").AddComponent<Multiplayer>();
		var w = new MultiplayerBuffer();
		bool b = true; char c = 'é'; byte y = 200; short s = -3; int i = -70000; float f = 1.25f;
		Quaternion q = new Quaternion(0.5f, 0.5f, 0.5f, 0.5f); Vector3 v = new Vector3(1, -2, 3);
		MultiplayerPlayer p = Multiplayer.player; string t = "Zoë";
		var inner = new MultiplayerBuffer();
		inner.Serialize(ref i);
		w.Serialize(ref b); w.Serialize(ref c); w.Serialize(ref y); w.Serialize(ref s); w.Serialize(ref i);
		w.Serialize(ref f); w.Serialize(ref q); w.Serialize(ref v); w.Serialize(ref p); w.Serialize(ref t); w.Serialize(ref inner);

		var r = new MultiplayerBuffer(w.data);
		bool b2 = false; char c2 = ' '; byte y2 = 0; short s2 = 0; int i2 = 0; float f2 = 0; Quaternion q2 = Quaternion.identity;
		Vector3 v2 = Vector3.zero; MultiplayerPlayer p2 = null; string t2 = null; MultiplayerBuffer inner2 = null;
		r.Serialize(ref b2); r.Serialize(ref c2); r.Serialize(ref y2); r.Serialize(ref s2); r.Serialize(ref i2);
		r.Serialize(ref f2); r.Serialize(ref q2); r.Serialize(ref v2); r.Serialize(ref p2); r.Serialize(ref t2); r.Serialize(ref inner2);
		int i3 = 0;
		inner2.Serialize(ref i3);

		Assert.Equal((b, c, y, s, i, f, q, v, t), (b2, c2, y2, s2, i2, f2, q2, v2, t2));
		Assert.Same(p, p2);
		Assert.Equal(i, i3);

		// A length prefix larger than the packet is refused before anything is read.
		var bad = new MultiplayerBuffer();
		int huge = 1000;
		bad.Serialize(ref huge);
		Assert.Throws<FormatException>(() => { string x = null; new MultiplayerBuffer(bad.data).Serialize(ref x); });
	}
}
