// Stand-in for Mirror's NetworkClient: the client side of this process. On the host it is connected
// to the in-process server through the local connection and sees the server's spawned objects.
using System;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        /// <summary>Connecting or connected.</summary>
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        /// <summary>This client's player object.</summary>
        public static NetworkIdentity localPlayer { get; internal set; }
        /// <summary>What the client does once disconnected (the NetworkManager's handler).</summary>
        internal static Action OnDisconnectedEvent;

        /// <summary>Connects the host client to the in-process server.</summary>
        internal static void ConnectHost()
        {
            active = true;
            isConnected = true;
        }

        /// <summary>Tells the server this client is ready for spawned objects.</summary>
        public static void Ready()
        {
            if (NetworkServer.localConnection != null) NetworkServer.localConnection.isReady = true;
        }

        /// <summary>Asks the server for a player object.</summary>
        public static void AddPlayer()
        {
            if (NetworkServer.localConnection == null)
            {
                Debug.LogError("AddPlayer requires a connection to the server.");
                return;
            }
            NetworkServer.OnAddPlayer?.Invoke(NetworkServer.localConnection);
        }

        /// <summary>
        /// Leaves the server: the host client's stop callbacks run on every spawned object (which stay
        /// spawned on the server) and the local connection is dropped.
        /// </summary>
        internal static void Disconnect()
        {
            if (!active) return;
            if (isConnected)
            {
                foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToList())
                {
                    if (identity != null) identity.StopOnClient();
                }
            }
            active = false;
            isConnected = false;
            localPlayer = null;
            NetworkConnectionToClient local = NetworkServer.localConnection;
            if (local != null)
            {
                local.isReady = false;
                NetworkServer.connections.Remove(local.connectionId);
                NetworkServer.localConnection = null;
            }
        }
    }
}
