// Stand-in for Mirror's NetworkAuthenticator: a component the NetworkManager asks to accept or
// reject each connection before OnServerConnect / OnClientConnect.
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        /// <summary>On the server, for each new connection: call ServerAccept or ServerReject.</summary>
        public virtual void OnServerAuthenticate(NetworkConnectionToClient conn)
        {
            ServerAccept(conn);
        }

        /// <summary>On the client, once connected: call ClientAccept or ClientReject.</summary>
        public virtual void OnClientAuthenticate()
        {
            ClientAccept();
        }

        protected void ServerAccept(NetworkConnectionToClient conn)
        {
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerAuthenticated(conn);
        }

        protected void ServerReject(NetworkConnectionToClient conn)
        {
            conn.Disconnect();
        }

        protected void ClientAccept()
        {
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnClientAuthenticated();
        }

        protected void ClientReject()
        {
            if (NetworkServer.localConnection != null) NetworkServer.localConnection.Disconnect();
        }
    }
}
