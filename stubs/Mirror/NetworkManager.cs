// Stand-in for Mirror's NetworkManager: starts and stops the host (server and local client in this
// process) and calls the virtual callbacks in Mirror's order. There is no transport: StartClient to
// another address fails at once, as a connection that times out.
using UnityEngine;
using System.Collections.Generic;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public string networkAddress = "localhost";
        /// <summary>Whether a client asks for a player object (playerPrefab) once connected.</summary>
        public bool autoCreatePlayer = true;
        public GameObject playerPrefab;
        /// <summary>The prefabs that can be spawned besides the player.</summary>
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public NetworkAuthenticator authenticator;

        public NetworkManagerMode mode { get; private set; }

        public virtual void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
        }

        /// <summary>Stops whatever runs, so no network state outlives the manager.</summary>
        public virtual void OnDestroy()
        {
            if (!ReferenceEquals(singleton, this)) return;
            if (mode == NetworkManagerMode.Host) StopHost();
            else if (mode == NetworkManagerMode.ClientOnly) StopClient();
            else if (mode == NetworkManagerMode.ServerOnly) StopServer();
            singleton = null;
        }

        /// <summary>
        /// Order: OnStartServer, OnStartHost, the scene objects spawned, OnStartClient, then the local connection:
        /// (authenticator) OnServerConnect, (authenticator) OnClientConnect, whose default readies the
        /// client and asks for the player, which the server makes in OnServerAddPlayer.
        /// </summary>
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active)
            {
                Debug.LogWarning("Server or Client already started.");
                return;
            }
            mode = NetworkManagerMode.Host;
            NetworkServer.Listen();
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            NetworkServer.OnAddPlayer = OnServerAddPlayerInternal;
            if (authenticator != null) authenticator.OnStartServer();
            OnStartServer();
            OnStartHost();
            NetworkServer.SpawnObjects();
            NetworkClient.ConnectHost();
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            if (authenticator != null) authenticator.OnStartClient();
            OnStartClient();
            NetworkConnectionToClient conn = new NetworkConnectionToClient(0);
            NetworkServer.SetLocalConnection(conn);
            if (authenticator != null) authenticator.OnServerAuthenticate(conn);
            else OnServerAuthenticated(conn);
            if (NetworkClient.isConnected)
            {
                if (authenticator != null) authenticator.OnClientAuthenticate();
                else OnClientAuthenticated();
            }
        }

        /// <summary>Order: OnStopHost, then StopClient (OnServerDisconnect of the local connection, OnClientDisconnect, OnStopClient), then StopServer (OnStopServer).</summary>
        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        /// <summary>Connects to the host at networkAddress; with no transport the attempt fails at once.</summary>
        public void StartClient()
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            mode = NetworkManagerMode.ClientOnly;
            NetworkClient.active = true;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            if (authenticator != null) authenticator.OnStartClient();
            OnStartClient();
            Debug.LogWarning("Could not connect to " + networkAddress + ": no transport in this process.");
            NetworkClient.Disconnect();
            OnClientDisconnectInternal();
        }

        public void StopClient()
        {
            if (mode == NetworkManagerMode.Offline) return;
            if (mode == NetworkManagerMode.Host && NetworkServer.localConnection != null) OnServerDisconnect(NetworkServer.localConnection);
            NetworkClient.Disconnect();
            OnClientDisconnectInternal();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            if (authenticator != null) authenticator.OnStopServer();
            OnStopServer();
            NetworkServer.Shutdown();
            mode = NetworkManagerMode.Offline;
        }

        void OnClientDisconnectInternal()
        {
            if (mode == NetworkManagerMode.ServerOnly || mode == NetworkManagerMode.Offline) return;
            if (authenticator != null) authenticator.OnStopClient();
            OnClientDisconnect();
            OnStopClient();
            mode = mode == NetworkManagerMode.Host ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
            NetworkClient.OnDisconnectedEvent = null;
        }

        /// <summary>The server accepted the connection (directly, or through the authenticator).</summary>
        internal void OnServerAuthenticated(NetworkConnectionToClient conn)
        {
            OnServerConnect(conn);
        }

        /// <summary>The client was accepted (directly, or through the authenticator).</summary>
        internal void OnClientAuthenticated()
        {
            OnClientConnect();
        }

        void OnServerAddPlayerInternal(NetworkConnectionToClient conn)
        {
            if (autoCreatePlayer && playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            if (autoCreatePlayer && playerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
                return;
            }
            if (conn.identity != null)
            {
                Debug.LogError("There is already a player for this connection.");
                return;
            }
            OnServerAddPlayer(conn);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopClient() { }

        /// <summary>On the server, when a client connected.</summary>
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }

        /// <summary>On the server, when a client disconnected: by default destroys its objects.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        /// <summary>On the server, when a client asks for a player: by default a clone of playerPrefab.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            GameObject player = Instantiate(playerPrefab);
            player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        /// <summary>On the client, when connected: by default readies and asks for a player.</summary>
        public virtual void OnClientConnect()
        {
            NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }

        /// <summary>On the client, when disconnected (or when a connection attempt failed).</summary>
        public virtual void OnClientDisconnect() { }
    }
}
