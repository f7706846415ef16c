/*
 * Runs a collectible die on the server from spawn to pickup. A spawned die falls under gravity and
 * slides to a stop, but stays put while a tile wall blocks its path. Once its ground timer fires
 * and the target is within 12 units, it locks on and homes in. Within 0.8 units it adds its amount
 * to the player, plays the pickup sound for the target and hides itself on all clients. A hidden
 * die is destroyed one second later, and a static list of server-side instances lets
 * ClearDiceInstances destroy them all at once.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Dice : NetworkBehaviour
{
    /// <summary>
    /// Filled by OnStartServer and emptied by OnStopServer, so it holds only dice live on this
    /// server.
    /// </summary>
    public static List<GameObject> managedDiceInstances = new List<GameObject>();

    public UnitAvatar target;
    public int amount = 1;

    private UnitAvatar acquired;

    private Timer collisionTimer = new Timer(0.2f);

    public SpriteRenderer spriteRenderer;

    [Header("Physics")]
    public float yVelocity;
    public Vector2 moveVelocity;

    public GameObject acquireFxPrefab;
    public StudioEventEmitter acquireSoundEvent;

    [Header("Destroy")]
    private Timer waitDestroyTimer = new Timer(1f);

    private TopdownActorRenderingMetadata topdownActor;
    private float angle;
    private float localY;
    private TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];

    public static void ClearDiceInstances()
    {
        foreach (GameObject diceInstance in managedDiceInstances)
        {
            Destroy(diceInstance);
        }

        managedDiceInstances.Clear();
    }

    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();

        localY = 0.0625f;
    }

    [ServerCallback]
    private void Update()
    {
        // A die whose target is gone is removed rather than left uncollectable.
        if (!target)
        {
            NetworkServer.Destroy(gameObject);
            return;
        }

        // RpcHide disables the body renderer after pickup; from then on the die only waits out the
        // one second timer before it is destroyed.
        if(!topdownActor.bodyRenderer.enabled)
        {
            if(waitDestroyTimer.Update(Time.deltaTime))
            {
                NetworkServer.Destroy(gameObject);
            }

            return;
        }
        else if(acquired)
        {
            Vector3 diff = acquired.transform.position - transform.position;
            if(diff.magnitude < 0.8f)
            {
                if (amount > 0)
                {
                    PlayerAvatar player = acquired as PlayerAvatar;
                    if(player != null)
                    {
                        player.AddDice(amount);
                    }
                }

                // With no client connection the sound plays here directly; otherwise only the
                // target's client hears it, through TargetAcquire.
                if(target.connectionToClient == null)
                {
                    if (acquireSoundEvent)
                    {
                        acquireSoundEvent.Play();
                    }
                }
                else
                {
                    TargetAcquire(target.connectionToClient);
                }

                RpcHide();
            }
            else
            {
                transform.Translate(diff.normalized * 10f * Time.deltaTime);
            }
        }
        else
        {
            // Gravity is 25 units/s²: a jump speed of 8 reaches its peak after 0.32 s and lands
            // after about 0.64 s.
            yVelocity -= 25f * Time.deltaTime;
            localY += yVelocity * Time.deltaTime;

            // Counts as landed only while falling, so a die launched from ground height is not
            // caught on its first frame.
            if(yVelocity < 0f && localY <= 0.0625f)
            {
                if(collisionTimer.Update(Time.deltaTime))
                {
                    // The 12 unit range is checked only when the ground timer fires, so a distant
                    // target leaves the die resting until a later check passes.
                    if((target.transform.position - transform.position).magnitude < 12f)
                    {
                        acquired = target;
                    }
                }

                localY = 0.0625f;
            }

            if (yVelocity < 0f && localY <= 0.0625f)
            {
                // Friction is ten times stronger on the ground: a speed of 5.4 stops in 0.18 s
                // there, against 1.8 s in the air.
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime * 10f);
            }
            else
            {
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime);
            }

            // Tile 기준으로 이동 여부 판단
            if (!Physics2D.Raycast(transform.position, moveVelocity.normalized, moveVelocity.magnitude, CombatManager.TileLayerMask))
            {
                // The ray covers one second of travel at the current speed; if it meets a tile,
                // the die does not move at all this frame.
                transform.Translate(moveVelocity * Time.deltaTime);
            }
        }

        float yPos = Mathf.Sin(angle) * 0.15f + 0.0625f;
        topdownActor.body.localPosition = new Vector3(0f, localY + yPos, 0f);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        managedDiceInstances.Add(gameObject);
    }

    public override void OnStopServer()
    {
        managedDiceInstances.Remove(gameObject);
        base.OnStopServer();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // DiceSpawner spawns each die with the target player's connection as owner, so only that
        // player sees it opaque; others see it at 25% alpha.
        if (isOwned)
        {
            spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            spriteRenderer.color = new Color(1f, 1f, 1f, 0.25f);
        }
    }

    public void AddPhysicalForce(Vector2 move, float jump)
    {
        moveVelocity = move;
        yVelocity = jump;
    }

    [ClientRpc]
    private void RpcHide()
    {
        if (acquireFxPrefab)
        {
            SpriteFx.Pool.Spawn(acquireFxPrefab, transform.position, null).SetBodyYPos(topdownActor.CenterYPos);
        }

        topdownActor.bodyRenderer.enabled = false;
    }

    [TargetRpc]
    private void TargetAcquire(NetworkConnectionToClient conn)
    {
        if (acquireSoundEvent)
        {
            acquireSoundEvent.Play();
        }
    }
}
