// Stand-in for Mirror's NetworkIdentity: the component that makes an object networked. Its state
// is live only while NetworkServer.spawned holds it, so a clone made by Instantiate of a spawned
// object starts unspawned, as in Mirror.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private uint m_AssetId;
        [NonSerialized] private uint m_NetId;
        [NonSerialized] private NetworkConnectionToClient m_Owner;

        /// <summary>
        /// Nonzero for an object placed in a scene (Mirror's editor assigns it; here whoever builds the
        /// scene), 0 for prefabs and their clones. A scene object outlives the server: shutdown unspawns
        /// and deactivates it, and NetworkServer.SpawnObjects spawns it again.
        /// </summary>
        public ulong sceneId;

        /// <summary>
        /// Id of the prefab this object comes from, shared by the prefab and its clones. Mirror takes
        /// it from the prefab's asset guid; here from a stable hash of the prefab's name.
        /// </summary>
        public uint assetId
        {
            get
            {
                if (m_AssetId == 0)
                {
                    uint hash = 2166136261;
                    foreach (char c in gameObject.name.Replace("(Clone)", "").Trim()) hash = (hash ^ c) * 16777619;
                    m_AssetId = hash == 0 ? 1 : hash;
                }
                return m_AssetId;
            }
        }

        internal bool IsSpawned => m_NetId != 0 && NetworkServer.spawned.TryGetValue(m_NetId, out NetworkIdentity id) && ReferenceEquals(id, this);

        public uint netId { get { return IsSpawned ? m_NetId : 0; } internal set { m_NetId = value; } }
        public bool isServer => IsSpawned && NetworkServer.active;
        public bool isClient => IsSpawned && NetworkClient.active;
        public bool isLocalPlayer => isClient && ReferenceEquals(NetworkClient.localPlayer, this);
        /// <summary>Owned by this process's client: on the host, owned by the local connection.</summary>
        public bool isOwned => isClient && m_Owner != null && ReferenceEquals(m_Owner, NetworkServer.localConnection);
        public NetworkConnectionToClient connectionToClient { get { return IsSpawned ? m_Owner : null; } internal set { m_Owner = value; } }

        /// <summary>The NetworkBehaviours of this object and of its children that have no identity of their own.</summary>
        List<NetworkBehaviour> Behaviours()
        {
            List<NetworkBehaviour> list = new List<NetworkBehaviour>();
            foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (ReferenceEquals(b.netIdentity, this)) list.Add(b);
            }
            return list;
        }

        void Each(Action<NetworkBehaviour> callback)
        {
            foreach (NetworkBehaviour b in Behaviours())
            {
                try
                {
                    callback(b);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void StartOnServer() { Each(b => b.OnStartServer()); }
        internal void StopOnServer() { Each(b => b.OnStopServer()); }

        /// <summary>The host client's side of a spawn: client start, then authority and local player.</summary>
        internal void StartOnClient()
        {
            Each(b => b.OnStartClient());
            if (isOwned) Each(b => b.OnStartAuthority());
            if (isLocalPlayer) Each(b => b.OnStartLocalPlayer());
        }

        internal void StopOnClient()
        {
            if (isLocalPlayer) Each(b => b.OnStopLocalPlayer());
            if (isOwned) Each(b => b.OnStopAuthority());
            Each(b => b.OnStopClient());
        }

        /// <summary>Destroyed without NetworkServer.Destroy: still unspawned, as Mirror does.</summary>
        void OnDestroy()
        {
            if (IsSpawned) NetworkServer.UnSpawn(this);
        }
    }
}
