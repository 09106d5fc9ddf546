/*
 * Runs automatic matchmaking through the backend component on the same GameObject: it requests a
 * host list, waits for the master server to answer, drops full hosts, pings the rest and tries
 * them in a ranked order, and starts its own server if no host is found or none accepts. FindMatch
 * starts the search coroutine and Cancel stops it. isSearching blocks overlapping searches, and
 * _waitingForHostList is shared between the coroutine and the master server event handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnityMatchmaker : MonoBehaviour
{
    public bool isSearching { get; private set; }

    private UnityMultiplayerBackend _backend;
    private bool _waitingForHostList = false;

    void Awake()
    {
        _backend = GetComponent<UnityMultiplayerBackend>();
        isSearching = false;
    }

    public void FindMatch()
    {
        // A call made while a search is running is ignored, so only one search runs at a time.
        if (this.isSearching)
            return;
        
        StartCoroutine(AutomatchRoutine(hostServerOnTimeout: true));
    }

    public void Cancel()
    {
        // This stops every coroutine on this component, not only the search, then resets both
        // flags so FindMatch can start again.
        StopAllCoroutines();
        isSearching = false;
        _waitingForHostList = false;
    }

    void OnMasterServerEvent(MasterServerEvent eventType)
    {
        // Only HostListReceived ends the wait; any other event leaves the flag set until the
        // ten-second limit.
        if (eventType == MasterServerEvent.HostListReceived)
        {
            _waitingForHostList = false;
        }
    }

    IEnumerator AutomatchRoutine(bool hostServerOnTimeout = true)
    {
        Debug.LogError("Starting automatch");
        isSearching = true;

        // Get available hosts
        _backend.RequestHostList();
        _waitingForHostList = true;
        // Time is summed from real time each frame, so the limit ignores Time.timeScale; for
        // example, three frames of 0.016 s give t of about 0.048.
        float t = 0f;
        while (t < 10f && _waitingForHostList)
        {
            float startTime = Time.realtimeSinceStartup;
            yield return null;
            t += (Time.realtimeSinceStartup - startTime);
        }
        // The flag is cleared here even after a timeout, so the loop state cannot leak into a
        // later search.
        _waitingForHostList = false;

        // Get all hosts
        List<HostData> possibleHosts = new List<HostData>(_backend.PollHostList());
        DebugUtils.enableLogging = true;
        Debug.LogError("Possible hosts found: " + possibleHosts.Count);

        // Remove hosts that are full
        possibleHosts.RemoveAll(host => host.connectedPlayers >= host.playerLimit);
        Debug.LogError("Found Hosts: " + possibleHosts.Count);

        // If no hosts...
        if (possibleHosts.Count == 0)
        {

            isSearching = false;
            _backend.StartServer();
            yield break;
        }
        

        // Ping all the ips to see which is closest
        var hostPings = new Dictionary<HostData, Ping>();
        for (int i = 0; i < possibleHosts.Count; i++)
        {
            hostPings.Add(possibleHosts[i], new Ping(possibleHosts[i].ip[0]));
        }

        var pingStartTime = Time.realtimeSinceStartup;
        // Waits up to ten real seconds and leaves early once every ping has finished.
        while (Time.realtimeSinceStartup < pingStartTime + 10f)
        {
            bool allPingsFinished = true;
            for (int i = 0; i < possibleHosts.Count; i++)
            {
                if (!hostPings[possibleHosts[i]].isDone)
                {
                    allPingsFinished = false;
                    break;
                }
            }

            if (allPingsFinished)
            {
                Debug.Log(Time.realtimeSinceStartup - pingStartTime);
                break;
            }

            yield return null;
        }

        // Order hosts by ping
        possibleHosts.Sort(delegate(HostData x, HostData y)
        {
            if (!x.useNat && y.useNat)
                return -1;

            if (x.useNat && !y.useNat)
                return 1;

            if (hostPings[x].isDone && hostPings[y].isDone)
                return hostPings[x].time.CompareTo(hostPings[y].time);

            if (hostPings[x].isDone && !hostPings[y].isDone)
                return -1;

            if (!hostPings[x].isDone && hostPings[y].isDone)
                return 1;

            return 0;
        });

        if (Debug.isDebugBuild)
        {
            string hostReport = string.Empty;
            for (int i = 0; i < possibleHosts.Count; i++)
            {
                var hostData = possibleHosts[i];
                // A value of -1 in the report marks a ping that has not finished.
                float pingTime = -1f;
                if (hostPings[hostData].isDone)
                {
                    pingTime = hostPings[hostData].time;
                }
                hostReport += hostData.ip[0] + "(" + hostData.connectedPlayers + " / " + hostData.playerLimit + ")"
                + (hostData.useNat ? " [NAT] " : " [NO NAT] ") + " = " + pingTime + "ms" + '\n';

            }
            DebugUtils.Log(hostReport);
        }

        // Try to connect
        for (int i = 0; i < possibleHosts.Count; i++)
        {
            // Try to connect to host
            _backend.Connect(possibleHosts[i]);

            // The loop waits one frame at a time while the backend is Connecting; only a Connected
            // result ends the search.
            while (_backend.connectionState == Multiplayer.ConnectionState.Connecting)
            {
                yield return null;
            }

            if (_backend.connectionState == Multiplayer.ConnectionState.Connected)
            {
                isSearching = false;
                yield break;
            }

            Debug.Log("Failed to connect: " + _backend.connectionState);
        }

        // If every host failed to connect, the search ends and this client hosts a server instead.
        isSearching = false;

        // If not connected, start serve
        _backend.StartServer();
    }
}
