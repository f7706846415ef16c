/*
 * Floats a crown above its owning unit and plays critical-swing effects. On the server, Update
 * eases the crown toward the owner's position plus offset, raises its body above the owner's head
 * and flips it to face the way it is moving. CreateCriticalSwing sends the owner's position to
 * every client, and each client spawns the swing effect and plays its sound.
 */
using UnityEngine;
using Mirror;
using FMODUnity;

public class CrownOfPride : NetworkBehaviour
{
    private TopdownActorRenderingMetadata TopdownActor { get; set; }

    private UnitAvatar owner;
    public Vector3 offset;
    public Transform centerLight;

    public GameObject criticalSwingFxPrefab;
    public StudioEventEmitter criticalSoundEvent;

    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    [ServerCallback]
    private void Update()
    {
        if(owner)
        {
            Vector3 diff = owner.transform.position - transform.position + offset;

            TopdownActor.body.localPosition = new Vector3(0f, owner.TopdownActor.YPos + owner.TopdownActor.size.y + 0.0625f, 0f);
            // Covers a fraction 20·deltaTime of the remaining gap each frame; at 50 fps that is
            // 40% of the gap, giving a quick eased follow.
            transform.position += diff * 20f * Time.deltaTime;
            if(Mathf.Abs(diff.x) > float.Epsilon)
            {
                Vector3 localScale = transform.localScale;
                localScale.x = Mathf.Sign(diff.x) * Mathf.Abs(localScale.x);

                transform.localScale = localScale;
            }
        }
    }

    public void SetOwner(UnitAvatar owner)
    {
        this.owner = owner;
    }

    public void CreateCriticalSwing()
    {
        if(isServer)
        {
            RpcCreateCriticalSwing(owner.transform.position, TopdownActor.YPos + centerLight.localPosition.y);
        }
    }

    [ClientRpc]
    public void RpcCreateCriticalSwing(Vector2 pos, float yPos)
    {
        SpriteFx.Pool.Spawn(criticalSwingFxPrefab, pos, null).SetBodyYPos(yPos);

        if (criticalSoundEvent)
        {
            criticalSoundEvent.Play();
        }
    }
}
