/*
 * A networked key that, on clients, drops its body sprite to the ground with simple gravity. When
 * a player picks it up, it runs an acquire sequence once for everyone. AcquireKey forwards the
 * player to a server command, which checks acquired and tells all clients to hide the key and play
 * its effects. It then starts the cut scene for that actor.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class JailKey : NetworkBehaviour
{
    // JailKey ID
    public int ID;

    // Effect
    public GameObject acquireFxPrefab;

    public NetworkCutScenePlayer cutScenePlayer;

    public TopdownActorRenderingMetadata topdownActor;
    /// <summary>
    /// Starts at 12 units per second upward, and Update subtracts 25 per second. The body therefore
    /// rises about 2.9 units (12²/50) before falling back and clamping to zero.
    /// </summary>
    private float gravityVelocity = 12.0f;
    private bool acquired;

    public StudioEventEmitter acquireSoundEvent;
    public Interactable interactable;

    #region MonoBehaviour Callback

    private void Update()
    {
        if (isClient)
        {
            if (topdownActor.bodyRenderer.enabled)
            {
                // 높이 
                float yPos = topdownActor.body.localPosition.y;
                gravityVelocity -= 25.0f * Time.deltaTime;
                yPos += gravityVelocity * Time.deltaTime;
                if (yPos <= 0)
                {
                    gravityVelocity = 0;
                    yPos = 0f;
                }
                topdownActor.body.localPosition = new Vector3(0f, yPos, 0f);
            }


        }
    }

    #endregion

    #region Main Method

    public void AcquireKey(GameObject actor)
    {
        if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar playerAvatar))
        {
            CmdAcquireKey(playerAvatar.gameObject);
        }
    }

    // Mirror RPC
    [Command(requiresAuthority = false)]
    private void CmdAcquireKey(GameObject actor) // 획득
    {
        // The flag is set inside the server command, so only the first request from any client
        // runs the sequence.
        if (acquired)
            return;
        acquired = true;

        RpcAcquireKey(actor.transform.position);


        cutScenePlayer.PlayCutSceneAnyClient(actor);
    }

    [ClientRpc]
    private void RpcAcquireKey(Vector3 position)
    {
        if (acquireFxPrefab)
        {
            uint id = SpriteFx.Pool.Spawn(acquireFxPrefab, position).SetBodyYPos(topdownActor.CenterYPos);
        }

        topdownActor.bodyRenderer.gameObject.SetActive(false);
        if (topdownActor.Shadow)
            topdownActor.Shadow.gameObject.SetActive(false);

        if (interactable)
            interactable.enabled = false;

        if (acquireSoundEvent)
            acquireSoundEvent.Play();
    }

    #endregion
}
