using Mirror;
using UnityEngine;

/// <summary>
/// The server's hold on a player's body: it keeps the body inside a box (a prevent area of its
/// own, apart from the spawners') until the server releases it.
/// </summary>
public class PreventPositionServer : NetworkBehaviour
{
    private const int PreventIndex = 2;

    public void PreventPositionServerAuthority(Vector2 bottomLeft, Vector2 topRight)
    {
        GetComponent<TopdownRigidbody>().PreventPosition(PreventIndex, bottomLeft, topRight);
    }

    public void ResetPreventPositionServerAuthority()
    {
        GetComponent<TopdownRigidbody>().ResetPreventPosition(PreventIndex);
    }
}
