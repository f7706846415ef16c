/*
 * Runs a networked laser through three synced states: waiting, firing and ending. The server
 * advances fireState from 0 to 1 to 2 on timers. While firing, it damages hitboxes that overlap
 * the box collider at fixed intervals, and it destroys the object after the end phase. Clients
 * rotate the visuals to the synced angle, reveal them to the owner or to all players, and play the
 * sound on entering state 1. Both animators share one transition list whose criteria read
 * fireState, so the visual IDLE, FIRE, LOOP, END sequence follows the synced value.
 */
using Audio;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class AskardDarknessLaser : NetworkBehaviour
{
    public bool forAllPlayer = false;

    [SyncVar]
    public float syncAngle = 0;
    public float NetworksyncAngle { get => syncAngle; set => syncAngle = value; }

    [SyncVar(hook = nameof(OnFireStateChanged))]
    public int fireState = 0;
    /// <summary>
    /// Unlike the plain angle setter, this setter calls the hook itself when the value changes, so
    /// OnFireStateChanged also runs on the side that assigns the value.
    /// </summary>
    public int NetworkfireState { get => fireState; set { int old = fireState; fireState = value; if (old != value) OnFireStateChanged(old, value); } }

    public float damage = 0f;

    public FMODUnity.StudioEventEmitter laserSoundEvent;

    public Animator2D_Basic headAnimator;
    public Animator2D_Basic bodyAnimator;
    public SpriteRenderer bodySpriteRenderer;
    public BoxCollider2D boxCollider2D;
    private ContactFilter2D contactFilter2D;

    private UnitAvatar owner;

    Vector2 attackDirection = Vector2.zero;
    /// <summary>
    /// The 0.4-second default is replaced by Initialize's waitTime before the first fire.
    /// </summary>
    Timer fireTimerOnServer = new Timer(0.4f);
    /// <summary>
    /// Spans the firing phase, and is then reused in state 2 advanced at five times the frame time,
    /// where a 1.2-second span passes in 0.24 seconds.
    /// </summary>
    Timer fireEndTimerOnServer = new Timer(1.2f);

    [Header("Collision")]
    public Timer collidionTimer = new Timer(0.22f);
    /// <summary>
    /// OverlapCollider fills at most this many entries, so more than ten overlaps in one check are
    /// not all reported.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[10];

    private void Awake()
    {
        // Zero scale hides both visuals until OnStartClient decides whether this client should see
        // them.
        headAnimator.transform.localScale = new Vector3(0f, 0f, 0f);
        bodyAnimator.transform.localScale = new Vector3(0f, 0f, 0f);
        // Restricts overlaps to the combat layer mask and counts trigger colliders too.
        contactFilter2D = new ContactFilter2D()
        {
            useLayerMask = true,
            layerMask = CombatManager.Topdown1FLayerMask,
            useTriggers = true
        };
    }

    void Start()
    {
        // IDLE moves to FIRE once fireState leaves 0. FIRE moves to LOOP at the end of its clip,
        // and LOOP moves to END when fireState reaches 2.
        List<FSMTransitionMetadata> transitions = new()
        {
            new FSMTransitionMetadata("IDLE", "FIRE", new FSMTransitionCriteria(delegate() { return fireState > 0; }), false),
            new FSMTransitionMetadata("FIRE", "LOOP", new FSMTransitionCriteria(delegate() { return true; }), true),
            new FSMTransitionMetadata("LOOP", "END", new FSMTransitionCriteria(delegate() { return fireState > 1; }), false),
        };

        headAnimator.SetTransition(transitions);
        bodyAnimator.SetTransition(transitions);
    }

    private void Update()
    {
        if (isClient)
        {
            bodySpriteRenderer.size = new Vector2(bodySpriteRenderer.size.x, 30f);
        }

        // Only the server runs the state timers and applies damage; clients follow through the
        // synced fireState.
        if (isServer)
        {
            if (fireState == 0)
            {
                if (fireTimerOnServer.Update(Time.deltaTime))
                {
                    NetworkfireState = 1;
                }
            }
            else if (fireState == 1)
            {
                if (collidionTimer.Update(Time.deltaTime))
                {
                    int numCollisions = boxCollider2D.OverlapCollider(contactFilter2D, colliders);
                    for (int i = 0; i < numCollisions; i++)
                    {
                        Collider2D collider = colliders[i];
                        if (collider != null && collider.TryGetComponent<Hitbox>(out Hitbox hitbox))
                        {
                            CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour();
                            if (combatBehaviour)
                            {
                                // When the laser is not for all players, any combat behaviour on a
                                // different client connection from this laser is skipped, so only
                                // the matching connection's unit takes damage.
                                if (forAllPlayer == false)
                                {
                                    if (combatBehaviour.connectionToClient != this.connectionToClient)
                                    {
                                        continue;
                                    }
                                }

                                DamageInstance damageInstance = DamageInstance.GetDamage(owner, "DarknessLaser", hitbox.transform.position, uint.MaxValue, damage, EDamageType.Projectile, EDamageFromType.DirectAttack, attackDirection);
                                combatBehaviour.ApplyDamage(damageInstance);
                            }
                        }
                    }
                }

                if (fireEndTimerOnServer.Update(Time.deltaTime))
                {
                    NetworkfireState = 2;
                }
            }
            else if (fireState == 2)
            {
                // The fivefold time step makes the end phase much shorter than the firing phase
                // before the object is removed.
                if (fireEndTimerOnServer.Update(Time.deltaTime * 5))
                {
                    // NetworkServer.Destroy removes the object on the server and on every client.
                    NetworkServer.Destroy(this.gameObject);
                }
            }
        }
    }

    public void Initialize(UnitAvatar owner, float damage, float angle, float waitTime)
    {
        this.owner = owner;
        this.damage = damage;
        NetworksyncAngle = angle;
        // The same angle gives the direction that each damage instance carries.
        attackDirection = BratavexUtility.GetVector2FromAngle(angle);
        fireTimerOnServer.time = waitTime;
        // Starts the cycle from the waiting state.
        NetworkfireState = 0;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        
        // The visuals and collider take the synced angle, which Initialize set on the server.
        headAnimator.transform.eulerAngles = new Vector3(0f, 0f, syncAngle);
        bodyAnimator.transform.eulerAngles = new Vector3(0f, 0f, syncAngle);
        boxCollider2D.transform.eulerAngles = new Vector3(0f, 0f, syncAngle);

        // Visuals stay at zero scale on every client except the owner, unless forAllPlayer is set.
        if (isOwned == true || forAllPlayer == true)
        {
            headAnimator.transform.localScale = new Vector3(1f, 1f, 1f);
            bodyAnimator.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Only the change into state 1 plays the laser sound; any other change does nothing here.
    /// </summary>
    void OnFireStateChanged(int oldState, int newState)
    {
        if (newState == 1)
        {
            if (laserSoundEvent)
            {
                laserSoundEvent.Play();
            }
        }
    }
}
