using Mirror;
using UnityEngine;

/// <summary>
/// Lets the server hold a player's body inside a box: the player moves its own body, so the box
/// goes to its owner's client, which keeps the body there until the server lets it go.
/// </summary>
public class PreventPositionServer : NetworkBehaviour
{
    /// <summary>The body's prevent area this uses (the boss arena uses 1).</summary>
    const int PreventAreaIndex = 2;

    public void PreventPositionServerAuthority(Vector3 bottomLeft, Vector3 topRight)
    {
        TargetPreventPosition(connectionToClient, bottomLeft, topRight);
    }

    public void ResetPreventPositionServerAuthority()
    {
        TargetResetPreventPosition(connectionToClient);
    }

    [TargetRpc]
    void TargetPreventPosition(NetworkConnectionToClient conn, Vector2 bottomLeft, Vector2 topRight)
    {
        GetComponent<TopdownRigidbody>().PreventPosition(PreventAreaIndex, bottomLeft, topRight);
    }

    [TargetRpc]
    void TargetResetPreventPosition(NetworkConnectionToClient conn)
    {
        GetComponent<TopdownRigidbody>().ResetPreventPosition(PreventAreaIndex);
    }
}
