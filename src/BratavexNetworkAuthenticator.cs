using Mirror;
using UnityEngine;

/// <summary>
/// Lets players into the session until the run has started: while AccessDeny_InDungeon is set
/// (DungeonManager sets it when the players enter the dungeon and clears it when the lobby loads;
/// the network manager sets it again when a started run is resumed),
/// a joining client is turned away. The host's own connection is always let in.
/// </summary>
public class BratavexNetworkAuthenticator : NetworkAuthenticator
{
    public static bool AccessDeny_InDungeon;

    public override void OnServerAuthenticate(NetworkConnectionToClient conn)
    {
        if (AccessDeny_InDungeon && !ReferenceEquals(conn, NetworkServer.localConnection))
        {
            Debug.Log($"Connection {conn.connectionId} rejected: the run has already started.");
            ServerReject(conn);
            return;
        }
        ServerAccept(conn);
    }

    public override void OnStopServer()
    {
        // A new session starts in the lobby.
        AccessDeny_InDungeon = false;
    }
}
