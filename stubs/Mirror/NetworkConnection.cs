// Stand-in for Mirror's NetworkConnection and NetworkConnectionToClient: the server's record of one
// connected client, its player object and the objects it owns. In one process the only one is the
// host's local connection (id 0).
using System.Collections.Generic;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        /// <summary>The player object of this connection.</summary>
        public NetworkIdentity identity { get; internal set; }
        /// <summary>The spawned objects this connection has authority over.</summary>
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();
        public bool isReady;

        protected NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public abstract void Disconnect();
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId)
        {
        }

        /// <summary>
        /// Drops the client: the server forgets the connection and raises OnDisconnectedEvent (whose
        /// default destroys the connection's objects); the local connection takes the host client down.
        /// </summary>
        public override void Disconnect()
        {
            isReady = false;
            if (!NetworkServer.connections.Remove(connectionId)) return;
            if (NetworkServer.OnDisconnectedEvent != null) NetworkServer.OnDisconnectedEvent(this);
            else NetworkServer.DestroyPlayerForConnection(this);
            if (ReferenceEquals(this, NetworkServer.localConnection))
            {
                NetworkClient.Disconnect();
                NetworkClient.OnDisconnectedEvent?.Invoke();
            }
        }
    }
}
