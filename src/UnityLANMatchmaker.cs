/*
 * Finds and advertises games on a local network over UDP without a master server. A host calls
 * RegisterHost, which starts a coroutine that binds broadcastPort and, about once per refreshTime,
 * answers any query whose text equals its game type with ten fields joined by the 0x7F character.
 * A client calls RequestHostList, which for five seconds broadcasts the game type every half
 * second and stores each valid reply by sender endpoint; PollHostList and FindHost read that
 * store. State is static, while the coroutines run on the singleton instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class UnityLANMatchmaker : AutoSingletonBehaviour<UnityLANMatchmaker> {
    public static int broadcastPort = 4321;
    public static float refreshTime = 1.0f;

    private const float _hostSearchTimeout = 5.0f;
    private const float _hostSearchInterval = 0.5f;
    /// <summary>
    /// Separates the fields of a reply; a field that contains this character changes the field
    /// count the parser checks for.
    /// </summary>
    private const char splitChar = (char)0x7F;

    private static HostData _registeredHostData;
    private static bool _hostRegistered = false;
    private static bool _searchingForHosts = false;
    /// <summary>
    /// Keyed by the sender of each reply, so repeated replies from one host replace its entry.
    /// </summary>
    private static Dictionary<EndPoint, HostData> _foundHostData = new Dictionary<EndPoint, HostData>();
    private Socket _broadcastListenSocket = null;

    public override void Awake() {
        base.Awake();

		// Static fields outlive any single instance, so the surviving singleton resets them.
		if (instance == this) {
	        _foundHostData = new Dictionary<EndPoint, HostData>();
	        _hostRegistered = false;
	        _instance = this;
		}
    }
	
	public override void OnDestroy() {
		if (_broadcastListenSocket != null) {
			_broadcastListenSocket.Close();
			_broadcastListenSocket = null;
		}
		// Its broadcast and search routines end with it, so a new matchmaker starts afresh.
		_hostRegistered = false;
		_searchingForHosts = false;
	}
	
	/// <summary>
	/// Has effect only while running as server; otherwise the coroutine exits at once and nothing
	/// is advertised. A second call is ignored while the host is registered.
	/// </summary>
	public static void RegisterHost(string gameType, string gameName, string comment = "") {
        // we can't open up sockets in a web player
        if (Application.isWebPlayer) {
            return;
        }

        // just leave if we've already registered ourselves
        if (_hostRegistered) {
            return;
        }

        // create our registered host data
        _registeredHostData = new HostData();
        _registeredHostData.gameName = gameName;
        _registeredHostData.gameType = gameType;
        _registeredHostData.comment = comment;
        _registeredHostData.guid = Network.player.guid;
        _registeredHostData.useNat = false;
		_registeredHostData.guid = Network.player.guid;
		_registeredHostData.passwordProtected = (Network.incomingPassword != string.Empty);
		// this works around an apparent unity bug where player limit = max connections
		_registeredHostData.playerLimit = Network.maxConnections + 1;
        _registeredHostData.ip = new string [] { Network.player.ipAddress };
        _registeredHostData.port = Network.player.port;
        // Counts the host itself on top of its connections.
        _registeredHostData.connectedPlayers = Network.connections.Length + 1;
		
		// start broadcasting
        instance.StartCoroutine(instance.BroadcastMatch());
    }

    /// <summary>
    /// Only clears the flag; the broadcast loop sees it on its next pass and closes the socket.
    /// </summary>
    public static void UnregisterHost() {
        _hostRegistered = false;
    }

    /// <summary>
    /// timeOut is passed to Socket.Select in microseconds, so 1000 waits at most one millisecond.
    /// The socket counts as usable if Select leaves it in the array; the error check only logs.
    /// </summary>
    private bool IsSocketUseable(Socket socket, bool forRead, int timeOut) {
        Socket[] status = new Socket[] {socket};
		if (forRead) {
        	Socket.Select(status, null, null, timeOut);
		}
		else {
			Socket.Select(null, status, null, timeOut);
		}
        Socket[] error = new Socket[] {socket};
        Socket.Select(null, null, error, timeOut);
        if (error[0] == socket) {
            DebugUtils.LogError("Error on socket");
        }
        return status[0] == socket;
    }

    private IEnumerator BroadcastMatch() {
        if (!Network.isServer) {
            yield break;
        }
        
        // setup our listing socket
        try {
            _broadcastListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _broadcastListenSocket.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
        }
        catch {
            if (_broadcastListenSocket != null) {
                _broadcastListenSocket.Close();
                _broadcastListenSocket = null;
            }
            DebugUtils.LogError("Error setting up broadcast port");
            UnityMultiplayerBackend backend = (FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend);
            backend.SendMessage("OnFailedToBroadcastLAN");
            yield break;
        }

        // start listening
        DebugUtils.Log("Started searching for clients");
        // Set before the first yield, so if binding succeeds it is already true by the time
        // StartCoroutine in RegisterHost returns.
        _hostRegistered = true;
        try {
            while (Network.isServer && _hostRegistered) {
                // At most one query is read per pass.
                if (IsSocketUseable(_broadcastListenSocket, true, 1000)) {
                    byte[] receivedData = new byte[1024];
                    EndPoint client = new IPEndPoint(IPAddress.Any, 0);
                    _broadcastListenSocket.ReceiveFrom(receivedData, ref client);

                    // The buffer starts zero-filled, so trimming NUL characters removes its unused
                    // tail. The query matches only when its text equals the game type exactly.
                    string queriedGameType = Encoding.UTF8.GetString(receivedData).Trim('\0');
                    DebugUtils.Log("Found client looking for game type: ", queriedGameType);
                    if (queriedGameType == _registeredHostData.gameType) {
                        // The player count is refreshed before each answer.
                        _registeredHostData.connectedPlayers = Network.connections.Length + 1;
                        string hostDetails = (_registeredHostData.gameType + splitChar +
                            _registeredHostData.gameName + splitChar +
                            _registeredHostData.comment + splitChar +
                            _registeredHostData.useNat.ToString() + splitChar +
                            _registeredHostData.connectedPlayers.ToString() + splitChar +
                            _registeredHostData.playerLimit.ToString() + splitChar +
                            _registeredHostData.ip[0] + splitChar +
                            _registeredHostData.port.ToString() + splitChar +
                            _registeredHostData.guid + splitChar +
                            _registeredHostData.passwordProtected.ToString());
                        byte[] sendData = Encoding.UTF8.GetBytes(hostDetails);
                        _broadcastListenSocket.SendTo(sendData, client);
                    }
                    else {
                        DebugUtils.Log(queriedGameType + " != " + _registeredHostData.gameType);
                    }
                }

                // Waits in real time, so a changed time scale does not slow or speed the loop.
                float waitTime = Time.realtimeSinceStartup + refreshTime;
                while (Time.realtimeSinceStartup < waitTime) {
                    yield return null;
                }
            }
        }
        finally {
            // Runs when the loop ends or the iterator is disposed, and clears the flag so
            // RegisterHost can be called again.
            _broadcastListenSocket.Close();
            _broadcastListenSocket = null;
            _hostRegistered = false;
        }
        DebugUtils.Log("Stopped searching for clients");
	}

	// The build setting names the address the search goes to (the LAN's broadcast address).
	private IPAddress GetBroadcastAddress() {
		return IPAddress.Parse(BuildPrefs.GetString("lanBroadcastAddress", IPAddress.Broadcast.ToString()));
	}

    private IEnumerator SearchForHosts(string gameType) {
        _searchingForHosts = true;
        float timeLeft = _hostSearchTimeout;
        float lastRealTime = Time.realtimeSinceStartup;
        // Broadcast must be enabled on the socket before it can send to a broadcast address.
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
        EndPoint endPoint = new IPEndPoint(GetBroadcastAddress(), broadcastPort);

        // Each search starts from an empty list.
        _foundHostData.Clear();
        DebugUtils.Log("Starting searching for hosts");

        try {
            while (timeLeft > 0) {
                // Paces the loop to one send and receive round per half second, which gives about
                // ten rounds within the five-second budget.
                while (lastRealTime + _hostSearchInterval > Time.realtimeSinceStartup) {
                    yield return null;
                } 

    			// send our request
                if (IsSocketUseable(socket, false, 1000)) {
                    DebugUtils.Log("Sending request to server");
                    byte[] sendData = Encoding.UTF8.GetBytes(gameType);
                    socket.SendTo(sendData, endPoint);
                }
    			// receive any answers
                if (IsSocketUseable(socket, true, 1000)) {
                    IPEndPoint server = new IPEndPoint(IPAddress.Any, 0);
                    EndPoint serverEndPoint = server;
                    DebugUtils.Log("Receiving reply from server");
                    byte[] receivedData = new byte[1024];
                    if (socket.ReceiveFrom(receivedData, ref serverEndPoint) > 0) {
                        string hostDetails = Encoding.UTF8.GetString(receivedData).Trim('\0');
                        string[] details = hostDetails.Split(splitChar);
                        // A reply is accepted only with exactly ten fields and the same game type.
                        // If bool.Parse or int.Parse throws on a field, the coroutine ends and the
                        // finally block still closes the socket.
                        if (details.Length == 10 && details[0] == gameType) {
                            HostData hostData = new HostData();
                            hostData.gameType = details[0];
                            hostData.gameName = details[1];
                            hostData.comment = details[2];
                            hostData.useNat = bool.Parse(details[3]);
                            hostData.connectedPlayers = int.Parse(details[4]);
                            hostData.playerLimit = int.Parse(details[5]);
                            hostData.ip = new string[] { details[6] };
                            hostData.port = int.Parse(details[7]);
                            hostData.guid = details[8];
                            hostData.passwordProtected = bool.Parse(details[9]);
                            _foundHostData[serverEndPoint] = hostData;
                        }
                        else if (details[0] != gameType) {
                            DebugUtils.Log("Incorrect game type : " + details[0]);
                        }
                        else {
                            DebugUtils.Log("Malformed packet with " + details.Length + " elements: " + hostDetails);
                        }
                    }
                }

                // The budget shrinks by real elapsed time, including the pacing wait.
                timeLeft -= Time.realtimeSinceStartup - lastRealTime;
                lastRealTime = Time.realtimeSinceStartup;
                yield return null;
            }
        }
        finally {
            socket.Close();
            _searchingForHosts = false;
        }

        DebugUtils.Log("Stopped searching for hosts");
    }

    public static void ClearHostList() {
        _foundHostData.Clear();
    }

    public static void RequestHostList(string gameType) {
        // we can't open up sockets in a web player
        if (Application.isWebPlayer) {
            return;
        }

        // A request made during an active search is ignored, and that search keeps its original
        // game type.
        if (!_searchingForHosts) {
            instance.StartCoroutine(instance.SearchForHosts(gameType));
        }
    }

    /// <summary>
    /// Returns a copy, so callers can hold it while searches keep changing the dictionary.
    /// </summary>
    public static HostData[] PollHostList() {
        List<HostData> hostDatas = new List<HostData>();
        foreach (HostData hostData in _foundHostData.Values) {
            hostDatas.Add(hostData);
        }
        return hostDatas.ToArray();
    }

    /// <summary>
    /// The first host with the given guid is returned; when none matches, ip is null and port is 0.
    /// </summary>
    public static bool FindHost(string guid, out string ip, out int port) {
        foreach (HostData hostData in _foundHostData.Values) {
            if (hostData.guid == guid) {
                ip = hostData.ip[0];
                port = hostData.port;
                return true;
            }
        }
        ip = null;
        port = 0;
        return false;
    }
}
