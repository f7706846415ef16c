// Stand-in for Mirror's NetworkBehaviour: a MonoBehaviour whose network state (isServer, isOwned,
// netId, ...) comes from the NetworkIdentity on its object or nearest parent, with the start/stop
// callbacks that NetworkServer calls on spawn and unspawn.
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The NetworkIdentity on this object or its nearest parent that has one.</summary>
        public NetworkIdentity netIdentity
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    NetworkIdentity identity = t.GetComponent<NetworkIdentity>();
                    if (identity != null) return identity;
                }
                return null;
            }
        }

        public uint netId { get { NetworkIdentity id = netIdentity; return id != null ? id.netId : 0; } }
        public bool isServer { get { NetworkIdentity id = netIdentity; return id != null && id.isServer; } }
        public bool isClient { get { NetworkIdentity id = netIdentity; return id != null && id.isClient; } }
        public bool isLocalPlayer { get { NetworkIdentity id = netIdentity; return id != null && id.isLocalPlayer; } }
        public bool isOwned { get { NetworkIdentity id = netIdentity; return id != null && id.isOwned; } }
        public NetworkConnectionToClient connectionToClient { get { NetworkIdentity id = netIdentity; return id != null ? id.connectionToClient : null; } }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }

        /// <summary>Overridden to true by classes that carry weaver output.</summary>
        public virtual bool Weaved() { return false; }

        /// <summary>
        /// Weaver output of a [ClientRpc]: sends the call to the clients. On the host the local client
        /// is the only one, so the registered handler runs at once with the written arguments.
        /// </summary>
        protected void SendRPCInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool includeOwner)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function " + functionFullName + " called without an active server.");
                return;
            }
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc " + functionFullName + " called on un-spawned object: " + name);
                return;
            }
            if (!NetworkClient.active || (!includeOwner && isOwned)) return;
            RemoteProcedureCalls.Invoke(functionFullName, new NetworkReader(writer.ToArray()), this, null);
        }
    }
}
