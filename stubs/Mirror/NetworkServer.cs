// Stand-in for Mirror's NetworkServer: the server side of the host. Spawn gives an object a netId
// and runs its start callbacks (server, then the host client's); Destroy runs the stop callbacks and
// destroys it; scene objects stay across a shutdown and SpawnObjects spawns them again. Without a
// transport, the only connection is the host's local one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        static uint nextNetId = 1;

        public static bool active { get; internal set; }
        /// <summary>The host client's connection (id 0), null without a host client.</summary>
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        /// <summary>Raised when a client disconnects; cleared by Shutdown.</summary>
        public static Action<NetworkConnectionToClient> OnDisconnectedEvent;
        /// <summary>What the server does on a client's add-player request (the NetworkManager's handler).</summary>
        internal static Action<NetworkConnectionToClient> OnAddPlayer;

        internal static void Listen()
        {
            active = true;
        }

        internal static void SetLocalConnection(NetworkConnectionToClient conn)
        {
            localConnection = conn;
            connections[conn.connectionId] = conn;
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active)
            {
                Debug.LogWarning("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (obj == null)
            {
                Debug.LogError("NetworkServer.Spawn: object is null");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            if (identity.IsSpawned)
            {
                Debug.LogWarning(identity + " with netId=" + identity.netId + " was already spawned.");
                return;
            }
            NetworkConnectionToClient owner = ownerConnection as NetworkConnectionToClient;
            identity.connectionToClient = owner;
            owner?.owned.Add(identity);
            uint netId = nextNetId++;
            identity.netId = netId;
            spawned[netId] = identity;
            identity.StartOnServer();
            if (NetworkClient.active && identity.IsSpawned) identity.StartOnClient();
        }

        /// <summary>Spawns obj owned by the connection of the player object ownerPlayer.</summary>
        public static void Spawn(GameObject obj, GameObject ownerPlayer)
        {
            NetworkIdentity identity = ownerPlayer != null ? ownerPlayer.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogError("Player object has no NetworkIdentity");
                return;
            }
            if (identity.connectionToClient == null)
            {
                Debug.LogError("Player object is not a player.");
                return;
            }
            Spawn(obj, identity.connectionToClient);
        }

        /// <summary>Makes player the player object of conn and spawns it owned by conn.</summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogWarning("AddPlayer: playerGameObject has no NetworkIdentity. Please make sure to add a NetworkIdentity to " + player);
                return false;
            }
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            conn.identity = identity;
            conn.isReady = true;
            if (ReferenceEquals(conn, localConnection)) NetworkClient.localPlayer = identity;
            Spawn(player, conn);
            return true;
        }

        /// <summary>Unspawns obj (stop callbacks) and destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning("NetworkServer.Destroy() called without an active server.");
                return;
            }
            if (obj == null) return;
            if (obj.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("NetworkServer.Destroy: " + obj + " has no NetworkIdentity");
                return;
            }
            UnSpawn(obj);
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>Takes obj out of the network (host client's stop callbacks, then the server's) without destroying it.</summary>
        public static void UnSpawn(GameObject obj)
        {
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity != null) UnSpawn(identity);
        }

        internal static void UnSpawn(NetworkIdentity identity)
        {
            if (!identity.IsSpawned) return;
            if (NetworkClient.active) identity.StopOnClient();
            identity.StopOnServer();
            spawned.Remove(identity.netId);
            NetworkConnectionToClient owner = identity.connectionToClient;
            if (owner != null)
            {
                owner.owned.Remove(identity);
                if (ReferenceEquals(owner.identity, identity)) owner.identity = null;
            }
            if (ReferenceEquals(NetworkClient.localPlayer, identity)) NetworkClient.localPlayer = null;
            identity.netId = 0;
            identity.connectionToClient = null;
        }

        /// <summary>Destroys the player object and every other object the connection owns.</summary>
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in conn.owned.ToList())
            {
                if (identity != null) Destroy(identity.gameObject);
            }
            conn.owned.Clear();
            conn.identity = null;
        }

        /// <summary>
        /// Activates and spawns every unspawned scene object (NetworkIdentity.sceneId set) whose parent is
        /// active: the NetworkManager calls it once the server has started.
        /// </summary>
        public static void SpawnObjects()
        {
            if (!active) return;
            List<NetworkIdentity> sceneObjects = new List<NetworkIdentity>();
            foreach (GameObject go in EngineLoop.objects.ToList())
            {
                NetworkIdentity identity = go.destroyed ? null : go.GetComponent<NetworkIdentity>();
                if (identity != null && identity.sceneId != 0 && !identity.IsSpawned
                    && (go.transform.parent == null || go.transform.parent.gameObject.activeInHierarchy)) sceneObjects.Add(identity);
            }
            foreach (NetworkIdentity identity in sceneObjects) identity.gameObject.SetActive(true);
            foreach (NetworkIdentity identity in sceneObjects) Spawn(identity.gameObject);
        }

        /// <summary>Stops the server: the host client goes with it, scene objects are unspawned and deactivated, every other spawned object is destroyed.</summary>
        internal static void Shutdown()
        {
            if (localConnection != null && NetworkClient.active)
            {
                NetworkClient.Disconnect();
                NetworkClient.OnDisconnectedEvent?.Invoke();
            }
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity == null) continue;
                UnSpawn(identity);
                if (identity.sceneId != 0) identity.gameObject.SetActive(false);
                else UnityEngine.Object.Destroy(identity.gameObject);
            }
            spawned.Clear();
            connections.Clear();
            localConnection = null;
            OnDisconnectedEvent = null;
            OnAddPlayer = null;
            active = false;
            nextNetId = 1;
        }
    }
}
