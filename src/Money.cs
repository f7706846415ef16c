/*
 * Update runs only on the server and takes one of three paths each frame: counting down to
 * destruction once the coin is hidden, flying to the claimed player, or falling and sliding.
 * Before it is claimed, localY and yVelocity move the body sprite up and down while moveVelocity
 * slides the coin across the ground. The renderer hidden by RpcHide doubles as the "already
 * collected" flag that Update checks first.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// A gold coin dropped in the world (a broken prop, a fountain). The server tosses it
/// (AddPhysicalForce); it falls and settles, then flies to the nearest living player within 12
/// units, who gains amount gold (raised by its MoneyDrop percent) once it is within 0.8 units. The coin then hides and is destroyed a
/// second later.
/// </summary>
public class Money : NetworkBehaviour
{
    public int amount = 10;
    public StudioEventEmitter acquireSoundEvent;

    [Header("Physics")]
    public float yVelocity;
    public Vector2 moveVelocity;

    private UnitAvatar acquired;
    private Timer collisionTimer = new Timer(0.2f);
    private Timer waitDestroyTimer = new Timer(1f);
    private TopdownActorRenderingMetadata topdownActor;
    private float localY;

    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        // The resting height: landing clamps localY back to this same value.
        localY = 0.0625f;
    }

    [ServerCallback]
    private void Update()
    {
        if (!topdownActor.bodyRenderer.enabled)
        {
            if (waitDestroyTimer.Update(Time.deltaTime))
            {
                NetworkServer.Destroy(gameObject);
            }
            return;
        }

        if (acquired && !acquired.IsDead)
        {
            Vector3 diff = acquired.transform.position - transform.position;
            if (diff.magnitude < 0.8f)
            {
                // The percent bonus is truncated. For example, amount 10 with MoneyDrop 25 gives
                // 10 + (int)2.5 = 12.
                acquired.AddMoney(amount + (int)(amount * (acquired.GetCustomStat(ECustomStat.MoneyDrop) / 100f)));
                RpcHide();
            }
            else
            {
                transform.Translate(diff.normalized * 10f * Time.deltaTime);
            }
            return;
        }

        yVelocity -= 25f * Time.deltaTime;
        localY += yVelocity * Time.deltaTime;
        // Only a falling coin lands, so a coin tossed upward from rest height still rises first.
        if (yVelocity < 0f && localY <= 0.0625f)
        {
            if (collisionTimer.Update(Time.deltaTime))
            {
                acquired = FindNearestPlayer(12f);
            }
            localY = 0.0625f;
            // On the ground the slide slows at 30 units per second squared, ten times the airborne
            // rate.
            moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime * 10f);
        }
        else
        {
            moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime);
        }

        // The ray is as long as the speed, so the coin freezes whenever a tile lies within one
        // second's travel.
        if (!Physics2D.Raycast(transform.position, moveVelocity.normalized, moveVelocity.magnitude, CombatManager.TileLayerMask))
        {
            transform.Translate(moveVelocity * Time.deltaTime);
        }
        topdownActor.body.localPosition = new Vector3(0f, localY, 0f);
    }

    private UnitAvatar FindNearestPlayer(float range)
    {
        UnitAvatar nearest = null;
        foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
        {
            UnitAvatar avatar = player.PlayerAvatar;
            float distance = Vector2.Distance(avatar.transform.position, transform.position);
            if (!avatar.IsDead && distance < range)
            {
                nearest = avatar;
                // Shrinking range makes each later player qualify only if strictly closer.
                range = distance;
            }
        }
        return nearest;
    }

    public void AddPhysicalForce(Vector2 move, float jump)
    {
        moveVelocity = move;
        yVelocity = jump;
    }

    [ClientRpc]
    private void RpcHide()
    {
        if (acquireSoundEvent)
        {
            acquireSoundEvent.Play();
        }
        topdownActor.bodyRenderer.enabled = false;
    }
}
