using Mirror;
using UnityEngine;

/// <summary>
/// A cut-scene that one player's deed sets off on the server and that then plays on every client:
/// PlayCutSceneAnyClient (the actor being the player who set it off) has each client play it
/// through its cutScenePlayer, where that one is playable.
/// </summary>
public class NetworkCutScenePlayer : NetworkBehaviour
{
    public CutScenePlayer cutScenePlayer;

    [Server]
    public void PlayCutSceneAnyClient(GameObject actor)
    {
        RpcPlayCutScene();
    }

    [ClientRpc]
    void RpcPlayCutScene()
    {
        if (cutScenePlayer.IsPlayable)
        {
            cutScenePlayer.PlayCutScene();
        }
    }
}
