/*
 * A piece of experience that pops out, settles, flies to its target avatar and credits it. The
 * server runs horizontal drift, pickup and despawn, while each client integrates the vertical hop
 * of the body sprite; AddPhysicalForce seeds both sides. After landing and a short collision
 * delay, a target within 12 units becomes acquired and the piece homes in at 10 units per second.
 * Within 0.8 units it adds experience, signals the owning client and hides its body everywhere,
 * then it is destroyed once waitDestroyTimer elapses. A static list tracks server instances so
 * they can be removed in bulk.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Mirror;
using Mirror.RemoteCalls;
using FMODUnity;

public class Exp : NetworkBehaviour
{
    /// <summary>
    /// OnStartServer fills this list and OnStopServer empties it, so it holds only objects that are
    /// live on the server.
    /// </summary>
    public static List<GameObject> managedExpInstances = new List<GameObject>();

	public static void ClearExpInstances()
	{
        foreach (var obj in managedExpInstances)
		{
            Destroy(obj);
		}
        managedExpInstances.Clear();
	}

    public UnitAvatar target;
    private UnitAvatar acquired = null;
    public int amount = 100;
    public SpriteRenderer spriteRenderer;

    [Header("Destroy")]
    private Timer waitDestroyTimer = new Timer(1);
    
    [Header("Physics")]
    public float yVelocity;
    public Vector2 moveVelocity;

    public GameObject acquireFxPrefab;

    public StudioEventEmitter acquireSoundEvent;

    private TopdownActorRenderingMetadata topdownActor;

    private Timer collisionTimer = new Timer(0.2f);

    private float angle;
    private float localY;

    [HideInInspector] public bool ignoreAdjustment;

    private void Awake()
	{
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        // Starts at the resting height that every landing check compares against.
        localY = 0.0625f;
    }

    private void Update()
    {
        if (isServer)
		{
            if(!target)
			{
                NetworkServer.Destroy(gameObject);
                return;
			}


            // A hidden body means the piece was already collected, so it lingers until
            // waitDestroyTimer reports done and skips all movement in the meantime.
            if (!topdownActor.bodyRenderer.enabled)
			{
                if (waitDestroyTimer.Update(Time.deltaTime))
				{
                    NetworkServer.Destroy(gameObject);
                }
                return;
			}

            if (acquired)
            {
                Vector3 direction = acquired.transform.position - transform.position;

                if (direction.magnitude < 0.8f)
                {
                    if (acquired.TryGetComponent(out LevelController levelController))
					{
                        if (ignoreAdjustment == false)
						{
                            // Shared pickups are split by at most three connections: an amount of
                            // 100 with two connections gives 50, and with five connections the
                            // count is clamped to three, so 33.33 rounds to 33.
                            int connectionCount = NetworkServer.connections.Count;
                            if (connectionCount > 3)
                            {
                                connectionCount = 3;
                            }
                            int divExp = Mathf.RoundToInt((float)amount / (float)connectionCount);
                            levelController.AddExp(divExp);
                        }
                        else
						{
                            levelController.AddExp(amount);
						}
					}
					// If the target has no client connection, the sound plays on the server
					// itself; otherwise the owning client gets the sound and effect through
					// TargetAcquire.
					if (target.connectionToClient == null)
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
                    topdownActor.bodyRenderer.enabled = false;
                }
                else
                {
                    transform.Translate(direction.normalized * 10 * Time.deltaTime);
                }
            }
            else
            {
                // Landing means falling while at or below the rest height; the isClient block
                // below advances these values.
                if (yVelocity < 0 && localY <= 0.0625f)
                {
                    // The piece becomes collectable only after collisionTimer has fired while it
                    // is grounded.
                    if (collisionTimer.Update(Time.deltaTime))
					{
                        Vector3 direction = target.transform.position - transform.position;
                        if (direction.magnitude < 12)
						{
                            acquired = target;
						}
                    }

                }

                if (yVelocity < 0 && localY <= 0.0625f)
                {
                    // Grounded friction is ten times the airborne rate, 30 units per second
                    // against 3, so a speed of 5 stops in about a sixth of a second on the ground.
                    moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3 * Time.deltaTime * 10);
                }
                else
                {
                    moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3 * Time.deltaTime);
                }

                // The cast runs along the movement direction with a length equal to the speed; a
                // tile hit cancels this frame's move instead of sliding along the tile.
                var rr = Physics2D.Raycast(transform.position, moveVelocity.normalized, moveVelocity.magnitude, CombatManager.TileLayerMask);
                if (!rr)
                {
                    transform.Translate(moveVelocity * Time.deltaTime);
                }
            }

        }

        if (isClient)
        {
            // Gravity of 25 units per second squared pulls the hop back down.
            yVelocity += -25f * Time.deltaTime;

            localY += yVelocity * Time.deltaTime;

            if (yVelocity < 0 && localY <= 0.0625f)
            {
                // The height is clamped but yVelocity keeps falling, so the landing condition
                // stays true from then on.
                localY = 0.0625f;
            }
        }
        float yPos = Mathf.Sin(angle) * 0.15f + 0.0625f;
        topdownActor.body.localPosition = new Vector3(0, localY + yPos, 0);
    }

    public override void OnStartServer()
	{
        base.OnStartServer();
        managedExpInstances.Add(this.gameObject);
    }

    public override void OnStopServer()
    {
        managedExpInstances.Remove(gameObject);
        base.OnStopServer();
    }

	public override void OnStartClient()
	{
		base.OnStartClient();

        // Only the owner, set when the server spawns the piece, sees it; every other client gets a
        // fully transparent sprite.
        if (isOwned)
		{
            spriteRenderer.color = new Color(1, 1, 1, 1);
		}
        else
		{
            spriteRenderer.color = new Color(1, 1, 1, 0);
		}
    }

    /// <summary>
    /// Sets the values locally for the server simulation and mirrors them to clients, which
    /// integrate the vertical hop.
    /// </summary>
    public void AddPhysicalForce(Vector2 move, float jump)
	{
        moveVelocity = move;
        yVelocity = jump;

        RpcAddPhysicalForce(move, jump);
    }

    [ClientRpc]
    private void RpcAddPhysicalForce(Vector2 move, float jump)
	{
        moveVelocity = move;
        yVelocity = jump;
    }

    [ClientRpc]
    private void RpcHide()
	{
        topdownActor.bodyRenderer.enabled = false;
    }

    [TargetRpc]
    private void TargetAcquire(NetworkConnectionToClient conn)
    {
        if (acquireSoundEvent)
        {
            acquireSoundEvent.Play();
        }
        if (acquireFxPrefab)
        {
            var fx = SpriteFx.Pool.Spawn(acquireFxPrefab, transform.position);
            fx.SetBodyYPos(topdownActor.CenterYPos);
        }
    }
}
