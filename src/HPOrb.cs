/*
 * Simulates on the server a healing pickup meant for one target avatar. AddPhysicalForce launches
 * it, and Update applies gravity, friction and wall checks until it lands. After landing it waits
 * out a short grounded delay, then homes on the target if the target is within 12 units. Within
 * 0.8 units it heals the target, hides itself on all clients through RpcHide, and is destroyed a
 * second later. Only the owning client renders the sprite, other players receive a faded colour,
 * and managedHpInstances tracks live server instances so ClearExpInstances can remove them all.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class HPOrb : NetworkBehaviour
{
    public int amount = 100;
    public UnitAvatar target;
    UnitAvatar acquired;

    private Timer collisionTimer = new Timer(0.2f);

    public SpriteRenderer spriteRenderer;

    [Header("Physics")]
    public float yVelocity;
    public Vector2 moveVelocity;

    [Header("Destroy")]
    Timer waitDestroyTimer = new Timer(1f);

    public GameObject acquireFxPrefab;
    public StudioEventEmitter acquireSoundEvent;

    TopdownActorRenderingMetadata topdownActor;
    TopdownRigidbody[] rigidbodies = new TopdownRigidbody[10];

    public static List<GameObject> managedHpInstances = new List<GameObject>();
    /// <summary>
    /// -1 until the one-time fade message has been sent to the other players.
    /// </summary>
    int serverPhase = -1;

    float angle;
    float localY;

    public static void ClearExpInstances()
    {
        foreach (var obj in managedHpInstances)
        {
            Destroy(obj);
        }
        managedHpInstances.Clear();
    }


    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        localY = 0.0625f;
    }

    // Update is called once per frame
    [ServerCallback]
    void Update()
    {
        if(!NetworkServer.active)
        {
            return;
        }

        if (!target)
        {
            NetworkServer.Destroy(gameObject);
            return;
        }

        // A disabled body renderer marks the orb as consumed; from then on the server only counts
        // down waitDestroyTimer before destroying it.
        if (!topdownActor.bodyRenderer.enabled)
        {
            if (waitDestroyTimer.Update(Time.deltaTime))
            {
                NetworkServer.Destroy(gameObject);
            }

            return;
        }

        if (serverPhase == -1)
        {
            // Sends the fade to every player except the target, once per orb.
            foreach (var c in PlayerSpawner.MultiplayerList)
            {
                if(target == c.PlayerAvatar)
                {
                    continue;
                }
                TargetSetColor(c.connectionToClient);
            }
            serverPhase = 0;
        }

        if (acquired && !acquired.IsDead)
        {
            var dir = acquired.transform.position - transform.position;
            // Within 0.8 units the heal is applied. The pickup sound plays locally for a
            // server-side target, and otherwise on the target's client.
            if(dir.magnitude < 0.8f)
            {
                acquired.Heal(amount);
                if(target.connectionToClient == null)
                {
                    if(acquireSoundEvent)
                    {
                        acquireSoundEvent.Play();
                    }
                }
                else
                {
                    TargetAcquire(target.connectionToClient);    
                }

                RpcHide(target.transform.position);
                topdownActor.bodyRenderer.enabled = false;
            }
            else
            {
                transform.Translate(dir.normalized * 10f * Time.deltaTime);
            }
        }
        else
        {
            // Gravity of 25 units per second squared acts on localY, the height above the 0.0625
            // ground level.
            yVelocity += -25f * Time.deltaTime;
            localY += yVelocity * Time.deltaTime;

            // While falling at ground level, the height is clamped and collisionTimer ticks. The
            // orb can be acquired only after about 0.2 s grounded, and only if the target is
            // within 12 units.
            if (yVelocity < 0f && localY <= 0.0625f)
            {
                if (collisionTimer.Update(Time.deltaTime))
                {
                    if ((target.transform.position - transform.position).magnitude < 12f)
                    {
                        acquired = target;
                    }
                }

                localY = 0.0625f;
            }

            if (yVelocity < 0f && localY <= 0.0625f)
            {
                // Friction is ten times stronger on the ground: 30 units per second squared
                // against 3 in the air.
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime * 10f);
            }
            else
            {
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime);
            }

            // The wall check uses the full velocity magnitude as its distance, not the frame's
            // step, and a blocked frame skips movement entirely.
            var hit = Physics2D.Raycast(transform.position, moveVelocity.normalized, moveVelocity.magnitude, CombatManager.TileLayerMask);
            
            if (!hit)
            {
                transform.Translate(moveVelocity * Time.deltaTime);
            }
        }

        float y = Mathf.Sin(angle) * 0.15f;

        topdownActor.body.localPosition = new Vector3(0f, localY + (y + 0.0625f), 0f);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        managedHpInstances.Add(gameObject);
    }

    public override void OnStopServer()
    {
        managedHpInstances.Remove(gameObject);
        base.OnStopServer();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Only the owning client shows the sprite.
        spriteRenderer.enabled = isOwned;
    }

    [TargetRpc]
    public void TargetSetColor(NetworkConnectionToClient conn)
    {
        Color c = spriteRenderer.color;

        c.a = 0.25f;
        spriteRenderer.color = c;
    }

    public void AddPhysicalForce(Vector2 move, float jump)
    {
        moveVelocity = move;
        yVelocity = jump;
        
    }

    [ClientRpc]
    private void RpcHide(Vector3 pos)
    {
        if (acquireFxPrefab)
        {
            SpriteFx.Pool.Spawn(acquireFxPrefab, pos, null).SetBodyYPos(topdownActor.CenterYPos);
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
