/*
 * Runs a networked boss unit that performs one attack pattern at a time. Outside callers start a
 * pattern through the Pattern methods, and most of them only begin when currentState is Idle; the
 * ordered explosion checks its own flag instead. On the server, Update advances each pattern's
 * phases, deals contact damage, spawns bullets and sets currentState back to Idle when the pattern
 * ends. Synced fields such as the state, the phase bytes, the aim angle and the chakram radius
 * carry that progress to clients. On clients, Update, the SyncVar hooks and the animator
 * transitions turn those values into warnings, crosshair, chakram objects, camera zoom and
 * effects. Some phases only move on when public methods such as StartSpinDashAnimation,
 * JumpAttackUpAnimation, FireBallAnimation, EndFireBallAnimation, HideAnimation and ShowAnimation
 * are called, and CancelCurrentAction tears down whatever pattern is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using GameEvent;
using Mirror;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class Unit_LibraryGuard : UnitAvatar, IHardPatternUnit
{
    /// <summary>
    /// Targets already hit by spin dash or chakram contact damage; both patterns share this list.
    /// The server adds one second-by-second aged entry per hit and removes it once its timer passes
    /// 1, so the same target can be hit again about once per second.
    /// </summary>
    public List<Attacked> attackedList = new();
    /// <summary>
    /// Client-side interval between afterimages, which are spawned only while spinning faster than
    /// 5.
    /// </summary>
    public Timer spinDashSilhouetteTimer = new(0.2f);
    
    /// <summary>
    /// Receives the full transition table from SetAnimationTransition in Start, so its states
    /// follow the synced fields below.
    /// </summary>
    public Animator2D_Basic thrustAnimator;

    /// <summary>
    /// Raised by PatternSpinDash and cleared when the dash decelerates to a stop or is cancelled;
    /// the plain setter does not run any hook.
    /// </summary>
    [Header("Zoom Out")] [SyncVar] public bool zoomOut;
    public bool NetworkzoomOut { get => zoomOut; set => zoomOut = value; }
    /// <summary>
    /// Client-side copy of zoomOut, so the camera zoom is set or reset once per change instead of
    /// every frame.
    /// </summary>
    private bool zoomOutClientside;

    [Header("Pattern")] [SyncVar(hook = nameof(OnCurrentStateChanged))]
    public EState currentState = EState.Idle;
    /// <summary>
    /// The setter calls OnCurrentStateChanged itself when the value actually changes, so the server
    /// plays the same state sounds that the SyncVar hook plays on clients.
    /// </summary>
    public EState NetworkcurrentState { get => currentState; set { EState old = currentState; currentState = value; if (old != value) OnCurrentStateChanged(old, value); } }

    /// <summary>
    /// Drives the IDLE to HIDE and HIDE to SHOW animator transitions and the hide/show effects; it
    /// is only written through Hide.
    /// </summary>
    [SyncVar(hook = nameof(OnHideTeleportChanged))]
    public bool hideTeleport;
    public bool NetworkhideTeleport { get => hideTeleport; set { bool old = hideTeleport; hideTeleport = value; if (old != value) OnHideTeleportChanged(old, value); } }

    public GameObject hideFxPrefab;
    public GameObject showFxPrefab;
    /// <summary>
    /// Server-side record that HideAnimation has started invulnerability and lowered canBeTarget by
    /// one. ShowAnimation and CancelCurrentAction undo both only while this is set, so repeated
    /// hide or show calls cannot push the counter out of balance.
    /// </summary>
    private bool hideInvulnerable;

    [Header("True Die")]
    [SyncVar(hook = nameof(OnTrueDiePhaseChanged))]
    public int trueDiePhase;
    public int NetworktrueDiePhase { get => trueDiePhase; set { int old = trueDiePhase; trueDiePhase = value; if (old != value) OnTrueDiePhaseChanged(old, value); } }
    /// <summary>
    /// Interval between true-die bursts; each burst shortens it by 0.015, with 0.12 as the floor.
    /// </summary>
    public Timer trueDieFxTimer = new(0.20f);
    public GameObject trueDieFxPrefab;
    public GameObject trueDieBigFxPrefab;
    public StudioEventEmitter dieExplosionSoundEvent;
    /// <summary>
    /// Fragments that are activated and unparented when trueDiePhase becomes 2; null entries are
    /// skipped.
    /// </summary>
    public Unit_LibraryLivingStatue_Fragment[] trueDiePartsObject = new Unit_LibraryLivingStatue_Fragment[0];

    [Header("Pattern Spin Dash")] public StudioEventEmitter spinDashSoundEmitter;
    /// <summary>
    /// Synced so that clients can decide locally when the speed is high enough (above 5) to draw
    /// afterimages.
    /// </summary>
    [SyncVar] public float spinDashSpeed;
    public float NetworkspinDashSpeed { get => spinDashSpeed; set => spinDashSpeed = value; }
    /// <summary>
    /// Phase 1 accelerates toward this speed at 5 per second. Contact damage is only checked while
    /// the speed is above 6, so this value must exceed 6 for the dash to hit anything directly.
    /// </summary>
    public float spinDashMaxSpeed = 4;
    /// <summary>
    /// Server-only. 0 waits for StartSpinDashAnimation, 1 accelerates and deals contact damage
    /// until spinDashTimer fires, and 2 decelerates at 20 per second until the pattern ends.
    /// </summary>
    private int spinDashPhase;
    /// <summary>
    /// Current travel direction. It is not normalized, so its length also scales the movement; each
    /// wall hit flips the sign of one component and takes that component's size from
    /// spinDashStartDirection.
    /// </summary>
    public Vector2 spinDashDirection = Vector2.one;
    public Vector2 spinDashStartDirection = Vector2.one;
    public Timer spinDashTimer = new(3);
    /// <summary>
    /// Centre offset and size of the contact box; OnDrawGizmos draws the same box in red.
    /// </summary>
    public Vector2 spinDashCollisionOffset = new (0, 0.5f);
    public Vector2 spinDashCollisionSize = new(1, 1);
    /// <summary>
    /// Static, so every instance shares this buffer. An overlap query keeps at most 10 colliders,
    /// and any colliders beyond that are not checked that frame.
    /// </summary>
    private static Collider2D[] spinDashColliders = new Collider2D[10];
    /// <summary>
    /// Bounce bullets land around this unit; if it is null or destroyed, a wall hit spawns nothing.
    /// </summary>
    public UnitAvatar spinDashTarget;
    public GameObject spinDashWallCollideBulletPrefab;
    public EventReference spinDashWallCollideSoundEvent;

    /// <summary>
    /// Set by RpcFireBall on each client to start the fireball animation.
    /// </summary>
    public Trigger fireBallAnimationTrigger = new();
    [Header("Pattern Fire Ball")] public GameObject fireBallPrefab;
    /// <summary>
    /// Written only on the server by PatternFireBall and read there by FireBallAnimation as the
    /// bullet's destination.
    /// </summary>
    private Vector3 fireBallPosition = Vector3.zero;
    public GameObject fireBallAreaPrefab;

    [Header("Pattern ZigzagBullet")] public int zigzagBulletCount = 7;
    public GameObject zigzagBulletPrefab;
    private Coroutine zigzagBulletCoroutine;
    /// <summary>
    /// Nine lists, one per volley index. Each list is passed to every gun that fires that volley,
    /// and all of them are cleared when the zigzag pattern starts or is cancelled.
    /// </summary>
    private List<CombatBehaviour>[] zigzagBulletSharedTarget = 
    {
        new(), new(), new(),
        new(), new(), new(),
        new(), new(), new()
    };

    [Header("Pattern Ordered Explosion")] public GameObject orderedExplosionPrefab;
    /// <summary>
    /// Server-side guard that stops a second ordered explosion from starting while one is running.
    /// It does not depend on currentState, so this pattern can overlap the others.
    /// </summary>
    private bool orderedExplosionTurnedOn;
    private Coroutine orderedExplosionCoroutine;

    [Header("Pattern Laser")] public Transform laserStartPoint;
    /// <summary>
    /// Number of beams per volley, spaced evenly: with 3, the beams are 120 degrees apart.
    /// </summary>
    public const int LaserDirectionCount = 3;
    /// <summary>
    /// Server-only. 0 moves the guard into position until laserPhaseTimer fires, and 1 fires
    /// volleys.
    /// </summary>
    public int laserPhase;
    public Vector3 laserMoveTargetPosition = Vector3.zero;
    public GameObject laserPrefab;
    public Timer laserAttackIntervalTimer = new(0.2f);
    public int laserAttackMaxCount = 5;
    /// <summary>
    /// Aim angle in degrees for beam 0. The server's beams and the clients' warning lines both read
    /// it, so the warnings turn along with the aim.
    /// </summary>
    [SyncVar] public float laserTargetAngle;
    public float NetworklaserTargetAngle { get => laserTargetAngle; set => laserTargetAngle = value; }
    private int laserAttackCount;
    /// <summary>
    /// Length of the move phase, and also the lifetime given to the warning lines in
    /// RpcCreateLaserWarning, so the warnings last about as long as the guard takes to get into
    /// position.
    /// </summary>
    public Timer laserPhaseTimer = new(1.2f);
    public float currentLaserAimSpeed;
    private List<UI_AOEWarning_RangeAttackLine> laserWarnings = new ();
    /// <summary>
    /// Passed to every laser bullet of one pattern run, and cleared when PatternLaser starts.
    /// </summary>
    private List<CombatBehaviour> laserAttackedList = new();
    public LibraryGuardCrosshair crosshairPrefab;
    /// <summary>
    /// Client-only marker that exists only while the state is Laser.
    /// </summary>
    private LibraryGuardCrosshair crosshairInstance;
    [SyncVar] private UnitAvatar laserTarget;
    public UnitAvatar NetworklaserTarget { get => laserTarget; set => laserTarget = value; }
    /// <summary>
    /// The aim turns at laserAimRotateSpeed degrees per second at first, slowing toward
    /// laserAimRotateSpeedEnd over currentLaserAimTime seconds; the private timer counts up from 0
    /// when PatternLaser starts.
    /// </summary>
    public float laserAimRotateSpeed = 60;
    public float laserAimRotateSpeedEnd = 30;
    public float currentLaserAimTime = 1;
    private float currentLaserAimTimer = 1;
    public Animator2D_Basic laserLightAnimator;
    
    /// <summary>
    /// Number of completed landings in the current jump attack, compared with jumpAttackCount in
    /// phase 5.
    /// </summary>
    private int currentJumpAttackCount;
    private Vector3 jumpTargetPosition = Vector3.zero;
    [Header("Pattern Jump Attack")]
    public Vector3 jumpAttackOffset = new(0, 0.375f);
    public int jumpAttackCount = 2;
    /// <summary>
    /// 0 waits on the ground, 1 rises, 2 hangs at the top, 3 tracks the target, 4 falls, and 5
    /// waits after landing; -1 marks a finished sequence. The animator reads it directly.
    /// </summary>
    [SyncVar] public sbyte jumpAttackPhase = 0;
    public sbyte NetworkjumpAttackPhase { get => jumpAttackPhase; set => jumpAttackPhase = value; }
    public Timer jumpAttackFollowTargetTimer = new(1);
    public UnitAvatar jumpAttackTarget;
    public NewWeaponFireData jumpAttackFireData;
    public Timer jumpAttackEndTimer = new(1);
    private UI_AOEWarning_MeleeAttackLine_Windmill jumpAttackWarning;
    public GameObject jumpAttackShockwaveBulletPrefab;
    /// <summary>
    /// The landing fires this many shockwaves, evenly spread: 6 gives one every 60 degrees.
    /// </summary>
    private const int ShockwaveCount = 6;
    /// <summary>
    /// Paces the ease-out rise in phase 1, and is then reused at triple speed for the hang in phase
    /// 2.
    /// </summary>
    public Timer jumpUpSpeedTimer = new(0.4f);
    public float jumpUpYPos = 5;

    [Header("Pattern Chakram")] 
    public EventReference chakramStartSoundEvent;
    public Timer chakramFxTimer = new (0.1f);
    public GameObject chakramFxPrefab;
    /// <summary>
    /// How long the blades stay at full spin in state 1 before they retract.
    /// </summary>
    public Timer chakramEndTimer = new(4);
    public Transform chakramCenterPoint;
    public GameObject chakramPrefab;
    /// <summary>
    /// 0 moves toward chakramTargetPosition, 1 spreads the three blades out and deals damage, and 2
    /// pulls them back in and ends the pattern.
    /// </summary>
    [SyncVar] public sbyte chakramState = 0;
    public sbyte NetworkchakramState { get => chakramState; set => chakramState = value; }
    public Vector3 chakramTargetPosition = Vector3.zero;
    public Timer chakramMoveTimer = new(0.5f);
    /// <summary>
    /// Distance of each blade from chakramCenterPoint. It grows at 2 per second up to 3, then
    /// shrinks at 5 per second down to 0.01.
    /// </summary>
    [SyncVar] public float currentChakramRadius = 0;
    public float NetworkcurrentChakramRadius { get => currentChakramRadius; set => currentChakramRadius = value; }
    /// <summary>
    /// Spin angle in degrees, advanced 1080 per second on the server; clients use it to place their
    /// blade objects.
    /// </summary>
    [SyncVar] public float currentChakramAngle = 0;
    public float NetworkcurrentChakramAngle { get => currentChakramAngle; set => currentChakramAngle = value; }
    public float chakramMoveSpeed = 3;
    /// <summary>
    /// Client-only blade objects. They are created on the first frame in which chakramState is 1 or
    /// more, and destroyed when the pattern ends or is cancelled.
    /// </summary>
    private GameObject[] chakrams = null;
    private static Collider2D[] chakramColliders = new Collider2D[10];
    public Timer chakramSilhouetteTimer = new(0.1f);

    /// <summary>
    /// Required by IHardPatternUnit; nothing in this class reads it.
    /// </summary>
    public bool HardPatternActivated { get; set; }

    /// <summary>
    /// Draws the spin dash contact box, using the same offset and size as the overlap query in
    /// Update.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + (Vector3) spinDashCollisionOffset, spinDashCollisionSize);
    }

    /// <summary>
    /// Adds this unit's states to the base transition table. Every condition reads a synced field
    /// (currentState, jumpAttackPhase, hideTeleport, trueDiePhase), so each peer's animator follows
    /// the server's pattern progress without its own messages.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();

        // spin dash
        list.Add(new FSMTransitionMetadata("IDLE", "SPIN_DASH_START",
            new FSMTransitionCriteria(() => { return currentState == EState.SpinDash; }), false));
        // The spin chain: start, loop, and then an end state once currentState stops being
        // SpinDash.
        list.Add(new FSMTransitionMetadata("SPIN_DASH_START", "SPIN_DASH",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("SPIN_DASH", "SPIN_DASH_END",
            new FSMTransitionCriteria(() => { return currentState != EState.SpinDash; }), false));
        list.Add(new FSMTransitionMetadata("SPIN_DASH_END", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        
        // jump attack
        list.Add(new FSMTransitionMetadata("IDLE", "JUMP_ATTACK_UP_START",
            new FSMTransitionCriteria(() => { return currentState == EState.JumpAttack && jumpAttackPhase >= 0; }), false));
        // The jump chain climbs through the up states when phase reaches 2 and starts the descent
        // when phase reaches 4, matching the server's phase changes in Update.
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_UP_START", "JUMP_ATTACK_UP_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_UP_LOOP", "JUMP_ATTACK_UP_END",
            new FSMTransitionCriteria(() => { return jumpAttackPhase >= 2; }), false));
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_UP_END", "JUMP_ATTACK_WAIT",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_WAIT", "JUMP_ATTACK_DOWN_START",
            new FSMTransitionCriteria(() => { return jumpAttackPhase >= 4; }), false));
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_DOWN_START", "JUMP_ATTACK_DOWN_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        // Lands on the same grounded check that the server's phase 4 uses before it deals the
        // landing damage.
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_DOWN_LOOP", "JUMP_ATTACK_DOWN_END",
            new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; }), false));
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_DOWN_END", "IDLE",
            new FSMTransitionCriteria(() => { return currentState != EState.JumpAttack; }), false));
        // Phase 0 after a landing means more jumps remain, so the animator loops straight back to
        // the up animation instead of going to IDLE.
        list.Add(new FSMTransitionMetadata("JUMP_ATTACK_DOWN_END", "JUMP_ATTACK_UP_START",
            new FSMTransitionCriteria(() => { return jumpAttackPhase == 0; }), false));
        
        // hide
        list.Add(new FSMTransitionMetadata("IDLE", "HIDE",
            new FSMTransitionCriteria(() => { return hideTeleport; }), false));
        list.Add(new FSMTransitionMetadata("HIDE", "SHOW",
            new FSMTransitionCriteria(() => { return !hideTeleport; }), false));
        list.Add(new FSMTransitionMetadata("SHOW", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        
        // laser
        list.Add(new FSMTransitionMetadata("IDLE", "LASER_START",
            new FSMTransitionCriteria(() => { return currentState == EState.Laser; }), false));
        list.Add(new FSMTransitionMetadata("LASER_START", "LASER_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("LASER_LOOP", "LASER_END",
            new FSMTransitionCriteria(() => { return currentState != EState.Laser; }), false));
        list.Add(new FSMTransitionMetadata("LASER_END", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        
        // fire ball
        list.Add(new FSMTransitionMetadata("IDLE", "FIREBALL",
            new FSMTransitionCriteria(() => { return currentState == EState.FireBall; }), false));
        list.Add(new FSMTransitionMetadata("FIREBALL", "IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        
        // trueDie
        list.Add(new FSMTransitionMetadata("IDLE", "TRUE_DIE",
            new FSMTransitionCriteria(() => { return trueDiePhase > 0; }), false));
        // TRUE_DIE can be entered from the airborne and falling states too, so a death mid-air is
        // not held until landing.
        list.Add(new FSMTransitionMetadata("AIRBORNE", "TRUE_DIE",
            new FSMTransitionCriteria(() => { return trueDiePhase > 0; }), false));
        list.Add(new FSMTransitionMetadata("DEADAIRBORNE", "TRUE_DIE",
            new FSMTransitionCriteria(() => { return trueDiePhase > 0; }), false));
        list.Add(new FSMTransitionMetadata("FALL", "TRUE_DIE",
            new FSMTransitionCriteria(() => { return trueDiePhase > 0; }), false));
        list.Add(new FSMTransitionMetadata("DEADFALL", "TRUE_DIE",
            new FSMTransitionCriteria(() => { return trueDiePhase > 0; }), false));
        
        return list;
    }

    /// <summary>
    /// Builds the animator tables after base setup; each animator is optional and is skipped if it
    /// is not assigned.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (thrustAnimator)
        {
            var fsmTransitions = SetAnimationTransition();
            thrustAnimator.SetTransition(fsmTransitions);
        }

        // The laser light uses its own two-state table, lit exactly while currentState is Laser.
        if (laserLightAnimator)
        {
            var fsmTransitions = new List<FSMTransitionMetadata>();
            fsmTransitions.Add(new FSMTransitionMetadata("IDLE", "LASER",
                new FSMTransitionCriteria(() => { return currentState == EState.Laser; }), false));
            
            fsmTransitions.Add(new FSMTransitionMetadata("LASER", "IDLE",
                new FSMTransitionCriteria(() => { return currentState != EState.Laser; }), false));
            
            laserLightAnimator.SetTransition(fsmTransitions);
        }
    }

    /// <summary>
    /// One entry in attackedList: the target and the seconds since it was hit.
    /// </summary>
    public class Attacked
    {
        public float timer;
        public CombatBehaviour combatBehaviour;
    }

    /// <summary>
    /// The server block advances whichever pattern is active and ages attackedList. The client
    /// block turns synced values into visuals. On a host both blocks run in the same frame.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (isServer)
        {
            if (currentState == EState.JumpAttack)
            {
                // Rising: the guard moves toward the jump target and Y follows an ease-out curve
                // until the timer fires. At that point Y is pinned to the top and a light gravity
                // is set for the hang.
                if (jumpAttackPhase == 1)
                {
                    var gap = jumpTargetPosition - transform.position;
                    // Covers twice the remaining gap per second, so each frame moves a fraction of
                    // the distance and the approach slows as it nears the target.
                    TopdownRigidbody.RequestMove(gap * 2 * Time.deltaTime);
                    if (jumpUpSpeedTimer.Update(Time.deltaTime))
                    {
                        TopdownRigidbody.YPosition = jumpUpYPos;
                        NetworkjumpAttackPhase = 2;
                        TopdownRigidbody.SetGravityVelocityAndScale(0.1f, 0.33f);
                    }
                    else
                    {
                        var ratio = jumpUpSpeedTimer.Ratio;
                        // Ease-out: at ratio 0.5, ratio2 = 1 - 0.25 = 0.75, so with jumpUpYPos 5
                        // the height is 3.75.
                        var ratio2 = 1 - (1 - ratio) * (1 - ratio);
                        TopdownRigidbody.YPosition = Mathf.Lerp(0, jumpUpYPos, ratio2);
                    }
                }
                else if(jumpAttackPhase == 2)
                {
                    var gap = jumpTargetPosition - transform.position;
                    TopdownRigidbody.RequestMove(gap * 2 * Time.deltaTime);
                    // Hanging: the timer runs at triple speed, so with 0.4 this phase takes about
                    // 0.13 seconds.
                    if (jumpUpSpeedTimer.Update(Time.deltaTime * 3))
                    {
                        NetworkjumpAttackPhase = 3;
                        // The warning lasts as long as jumpAttackFollowTargetTimer, which is
                        // exactly how long phase 3 keeps tracking before the drop.
                        RpcCreateJumpAttackWarning(jumpAttackFollowTargetTimer.time);
                        TopdownRigidbody.SetGravityVelocity(1);
                        // Takes a fresh target position before tracking; if the target is gone,
                        // the previous position is kept.
                        if (jumpAttackTarget)
                        {
                            jumpTargetPosition = jumpAttackTarget.transform.position;
                        }
                    }
                }
                else if(jumpAttackPhase == 3)
                {
                    var gap = jumpTargetPosition - transform.position;
                    // Tracks at four times the remaining gap per second, faster than during the
                    // rise.
                    TopdownRigidbody.RequestMove(gap * 4 * Time.deltaTime);
                    if (jumpAttackFollowTargetTimer.Update(Time.deltaTime))
                    {
                        NetworkjumpAttackPhase = 4;
                        // A strong downward velocity makes the drop quick; phase 4 then waits for
                        // the rigidbody to report ground.
                        TopdownRigidbody.SetGravityVelocityAndScale(-30, 1f);
                    }
                }
                else if (jumpAttackPhase == 4)
                {
                    if (TopdownRigidbody.IsGrounded)
                    {
                        // Zeroes height and gravity velocity before the attack, so the landing
                        // spot is the ground position plus jumpAttackOffset.
                        TopdownRigidbody.YPosition = 0;
                        TopdownRigidbody.SetGravityVelocity(0);
                        NetworkjumpAttackPhase = 5;
                        RpcJumpAttackSwingFx();
                        var pos = transform.position + jumpAttackOffset;
                        // The direct landing hit, placed at the offset position used by the
                        // warning and the swing effect.
                        jumpAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, pos, pos, 0, null, null, 1, null, false, 0, 1, 0);
                        for (int i = 0; i < ShockwaveCount; i++)
                        {
                            // Angles are 360 / ShockwaveCount * i, so with 6 the shockwaves go out
                            // at 0, 60, 120, 180, 240 and 300 degrees. Each one deals half damage
                            // toward a point 10 units away.
                            var dir = BratavexUtility.GetVector3FromAngle(360f / ShockwaveCount * i);
                            Bullet.Pool.Spawn(jumpAttackShockwaveBulletPrefab, pos, false, EDamageFromType.DirectAttack,
                                "BasicAttack", RequestStandardDamage() * 0.5f, 0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                0, pos, pos + dir.normalized * 10);
                        }
                    }
                }
                else if (jumpAttackPhase == 5)
                {
                    // After the post-landing pause, count the landing. With jumpAttackCount 3, the
                    // third landing ends the pattern, and the earlier ones restart from phase 0.
                    if (jumpAttackEndTimer.Update(Time.deltaTime))
                    {
                        currentJumpAttackCount++;
                        if (currentJumpAttackCount >= jumpAttackCount)
                        {
                            // -1 fails the animator's phase checks, so the DOWN_END state waits
                            // for the Idle transition instead of looping.
                            NetworkjumpAttackPhase = -1;
                            NetworkcurrentState = EState.Idle;
                        }
                        else
                        {
                            NetworkjumpAttackPhase = 0;
                            // Gravity scale is zeroed again and the target re-aimed; the next rise
                            // then waits for JumpAttackUpAnimation to set phase 1.
                            TopdownRigidbody.SetGravityScale(0);
                            if (jumpAttackTarget)
                            {
                                jumpTargetPosition = jumpAttackTarget.transform.position;
                            }
                        }
                    }
                }
            }
            else if(currentState == EState.Laser)
            {
                
                
                // Move phase: each frame covers laserPhaseTimer.time * 2 times the remaining gap
                // per second, 2.4 with the default 1.2.
                if (laserPhase == 0)
                {
                    var gap = laserMoveTargetPosition - transform.position;
                    TopdownRigidbody.RequestMove(gap * (laserPhaseTimer.time * 2) * Time.deltaTime);
                    if (laserPhaseTimer.Update(Time.deltaTime))
                    {
                        laserPhase = 1;
                    }
                }
                else
                {
                    // Each time the interval timer fires, the server fires one volley of
                    // LaserDirectionCount beams from laserStartPoint; all beams share
                    // laserAttackedList.
                    if (laserAttackIntervalTimer.Update(Time.deltaTime))
                    {
                        for (int i = 0; i < LaserDirectionCount; i++)
                        {
                            var dir = BratavexUtility.GetVector3FromAngle(
                                laserTargetAngle + i * (360f / LaserDirectionCount));
                            Bullet.Pool.Spawn(laserPrefab, laserStartPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                                RequestStandardDamage(), 0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
                                0, laserStartPoint.position, laserStartPoint.position + dir.normalized * 10, laserAttackedList);
                        }

                        laserAttackCount++;
                        // With laserAttackMaxCount 5, the fifth volley returns the guard to Idle;
                        // the animator and the clients then leave the laser states.
                        if (laserAttackCount >= laserAttackMaxCount)
                        {
                            NetworkcurrentState = EState.Idle;
                        }
                    }
                }

                // The aim runs in both phases and starts from the angle set in PatternLaser, so
                // the warnings already turn during the move phase.
                currentLaserAimTimer += Time.deltaTime;
                if (laserTarget)
                {
                    var angleNew = BratavexUtility.GetAngle(laserTarget.transform.position, laserStartPoint.position);
                    // Mathf.Lerp clamps its factor, so the speed goes from 60 to 30 over the first
                    // second and then stays at 30; at 0.5 seconds it is 45 degrees per second.
                    currentLaserAimSpeed = Mathf.Lerp(laserAimRotateSpeed, laserAimRotateSpeedEnd, currentLaserAimTimer / currentLaserAimTime);
                    // MoveTowardsAngle takes the shorter way around, so aiming from 350 toward 10
                    // turns through 0 rather than back through 180.
                    NetworklaserTargetAngle = Mathf.MoveTowardsAngle(laserTargetAngle, angleNew, currentLaserAimSpeed * Time.deltaTime);
                }
            }
            else if(currentState == EState.SpinDash)
            {
                if (spinDashPhase == 1)
                {
                    // Starts at half of spinDashMaxSpeed (set by StartSpinDashAnimation) and
                    // climbs at 5 per second.
                    NetworkspinDashSpeed = Mathf.MoveTowards(spinDashSpeed, spinDashMaxSpeed, 5 * Time.deltaTime);
                    if (spinDashSpeed > 6)
                    {
                        // Contact damage only applies above speed 6; the box follows the guard's
                        // position shifted by spinDashCollisionOffset.
                        var cnt = Physics2D.OverlapBoxNonAlloc(transform.position + (Vector3) spinDashCollisionOffset, spinDashCollisionSize, 0, spinDashColliders, CombatManager.Topdown1FLayerMask);
                        for (int i = 0; i < cnt; i++)
                        {
                            if (spinDashColliders[i].TryGetComponent(out Hitbox hitbox))
                            {
                                var combat = hitbox.GetCombatBehaviour(0);
                                if (combat)
                                {
                                    // Linear search through attackedList, so a target already hit
                                    // within the last second is skipped until its entry expires.
                                    var exists = false;
                                    foreach (var col in attackedList)
                                    {
                                        if (col.combatBehaviour == combat)
                                        {
                                            exists = true;
                                            break;
                                        }
                                    }

                                    if (!exists)
                                    {
                                        // Slice damage from the guard's position, pushed along the
                                        // current dash direction.
                                        var dmg = DamageInstance.GetDamage(this, "SpinDash", transform.position,
                                            GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(),
                                            EDamageType.Slice, EDamageFromType.DirectAttack, spinDashDirection, 25, 1);
                                        combat.ApplyDamage(dmg);
                                        attackedList.Add(new Attacked() { timer = 0, combatBehaviour = combat });
                                    }
                                }
                            }
                        }
                    }
                    
                    // When spinDashTimer fires, the dash stops accelerating and enters the
                    // slowdown phase; spinDashPhase resets only after the speed falls to 0.01.
                    if (spinDashTimer.Update(Time.deltaTime))
                    {
                        spinDashPhase = 2;
                    }
                }
                else if (spinDashPhase == 2)
                {
                    NetworkspinDashSpeed = Mathf.MoveTowards(spinDashSpeed, 0, 20 * Time.deltaTime);
                    if (spinDashSpeed <= 0.01f)
                    {
                        // spinDashPhase goes back to 0 together with zoomOut and the Idle state,
                        // so the next PatternSpinDash starts clean.
                        spinDashPhase = 0;
                        NetworkzoomOut = false;
                        NetworkcurrentState = EState.Idle;
                    }
                }

                // Runs only where this object has transform authority. A wall contact flips the
                // direction component that was heading into it and fires a bounce bullet. Checking
                // the sign first stops the same wall from triggering twice while the guard is
                // still touching it.
                if (transformAuthority)
                {
                    // 벽 코드
                    if (TopdownRigidbody.collisions.left && spinDashDirection.x < 0)
                    {
                        spinDashDirection.x = Mathf.Abs(spinDashStartDirection.x);
                        SpinDashWallCollide();
                    }
                    else if (TopdownRigidbody.collisions.right && spinDashDirection.x > 0)
                    {
                        spinDashDirection.x = -Mathf.Abs(spinDashStartDirection.x);
                        SpinDashWallCollide();
                    }

                    if (TopdownRigidbody.collisions.below && spinDashDirection.y < 0)
                    {
                        spinDashDirection.y = Mathf.Abs(spinDashStartDirection.y);
                        SpinDashWallCollide();
                    }
                    else if (TopdownRigidbody.collisions.above && spinDashDirection.y > 0)
                    {
                        spinDashDirection.y = -Mathf.Abs(spinDashStartDirection.y);
                        SpinDashWallCollide();
                    }
                }

                if (transformAuthority && TopdownRigidbody != null)
                {
                    // Speed times the direction vector, so with start direction (1,1) and speed 4
                    // the guard moves about 5.66 units per second diagonally.
                    TopdownRigidbody.RequestMove(spinDashSpeed * spinDashDirection * Time.deltaTime);
                }
            }
            else if(currentState == EState.Chakram)
            {
                // 1080 degrees per second is three turns per second; subtracting 360 keeps the
                // angle within one wrap.
                NetworkcurrentChakramAngle = currentChakramAngle + Time.deltaTime * 1080;
                if (currentChakramAngle > 360)
                {
                    NetworkcurrentChakramAngle = currentChakramAngle - 360;
                }
                if (chakramState == 0)
                {
                    var gap = chakramTargetPosition - transform.position;
                    // Covers chakramMoveSpeed times the remaining gap per second, 3 by default.
                    TopdownRigidbody.RequestMove(gap * (chakramMoveSpeed * Time.deltaTime));
                    if (chakramMoveTimer.Update(Time.deltaTime))
                    {
                        NetworkchakramState = 1;
                    }
                }
                else if (chakramState == 1)
                {
                    // The radius grows at 2 per second up to 3, so the blades need 1.5 seconds to
                    // reach full reach.
                    NetworkcurrentChakramRadius = currentChakramRadius + Time.deltaTime * 2;
                    if (currentChakramRadius > 3)
                    {
                        NetworkcurrentChakramRadius = 3;
                    }
                    
                    for (int i = 0; i < 3; i++)
                    {
                        // The three blades sit 120 degrees apart. Y is scaled by 0.625, so the
                        // circle becomes an ellipse: at radius 3, angle 0 puts a blade 3 to the
                        // side and angle 90 puts one 1.875 up.
                        var vec = BratavexUtility.GetVector2FromAngle(currentChakramAngle + i * 120);
                        vec.y *= 0.625f;
                        // Each blade hits within a circle of radius 0.5 around its position; the
                        // client places its blade objects with the same formula.
                        var cnt = Physics2D.OverlapCircleNonAlloc(chakramCenterPoint.position + (Vector3) vec * currentChakramRadius,
                            0.5f, chakramColliders, CombatManager.Topdown1FLayerMask);
                        for (int j = 0; j < cnt; j++)
                        {
                            if (chakramColliders[j].TryGetComponent(out Hitbox hitbox))
                            {
                                var combat = hitbox.GetCombatBehaviour(0);
                                if (!combat) continue;

                                var exists = false;
                                foreach (var col in attackedList)
                                {
                                    if (col.combatBehaviour == combat)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists)
                                {
                                    var dmg = DamageInstance.GetDamage(this, "Chakram", transform.position,
                                        GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(),
                                        EDamageType.Slice, EDamageFromType.DirectAttack, spinDashDirection, 25, 1);
                                    combat.ApplyDamage(dmg);
                                    attackedList.Add(new Attacked() { timer = 0, combatBehaviour = combat });
                                }
                            }
                        }
                    }
                    
                    // State 2 pulls the blades in at 5 per second; from radius 3 that takes about
                    // 0.6 seconds before Idle.
                    if (chakramEndTimer.Update(Time.deltaTime))
                    {
                        NetworkchakramState = 2;
                    }
                }
                else if (chakramState == 2)
                {
                    NetworkcurrentChakramRadius = currentChakramRadius - Time.deltaTime * 5;
                    if (currentChakramRadius < 0.01f)
                    {
                        NetworkcurrentChakramRadius = 0.01f;
                        NetworkcurrentState = EState.Idle;
                    }
                }
            }

            // Loops backward so that RemoveAt does not skip the entry after a removed one.
            for (int i = attackedList.Count -1 ; i >= 0; i--)
            {
                attackedList[i].timer += Time.deltaTime;
                if (attackedList[i].timer > 1)
                {
                    attackedList.RemoveAt(i);
                }
            }
        }

        if (isClient)
        {
            // Keeps the jump warning fixed at the offset above the guard while it moves during the
            // tracking phase.
            if (jumpAttackWarning && jumpAttackWarning.IsSpawned)
            {
                var pos = transform.position + jumpAttackOffset;
                jumpAttackWarning.transform.position = pos;
            }
            
            // Each burst shakes the camera, plays the explosion sound and spawns three effects at
            // random points within 1.5 of a spot one unit above the guard.
            if (trueDiePhase == 1 && trueDieFxTimer.Update(Time.deltaTime))
            {
                // Bursts speed up: intervals go 0.2, 0.185, 0.17, 0.155, 0.14, 0.125, and then
                // 0.12 from there on.
                trueDieFxTimer.time -= 0.015f;
                if (trueDieFxTimer.time < 0.12f)
                {
                    trueDieFxTimer.time = 0.12f;
                }
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.03f, 0.03f), 0.06f, 1);
                if (dieExplosionSoundEvent)
                {
                    dieExplosionSoundEvent.Play();
                }
                SpriteFx.Pool.Spawn(trueDieFxPrefab, transform.position + new Vector3(0,1) + (Vector3) Random.insideUnitCircle * 1.5f);
                SpriteFx.Pool.Spawn(trueDieFxPrefab, transform.position + new Vector3(0,1) + (Vector3) Random.insideUnitCircle * 1.5f);
                SpriteFx.Pool.Spawn(trueDieFxPrefab, transform.position + new Vector3(0,1) + (Vector3) Random.insideUnitCircle * 1.5f);
            }

            if (laserWarnings.Count > 0)
            {
                for (int i = 0; i < laserWarnings.Count; i++)
                {
                    if (laserWarnings[i] && laserWarnings[i].IsSpawned)
                    {
                        // Spreads the warnings by 360 / count and follows the synced aim angle, so
                        // the lines match the beams the server will fire; warnings no longer
                        // spawned are skipped.
                        var addedAngle = 360f / laserWarnings.Count * i;
                        laserWarnings[i].SetFromTo(laserStartPoint.position, laserStartPoint.position + BratavexUtility.GetVector3FromAngle(laserTargetAngle + addedAngle) * 10);
                    }
                }
            }
            
            if (currentState == EState.SpinDash)
            {
                // Afterimages appear only above speed 5; the server's damage threshold is 6.
                if (spinDashSpeed > 5 && spinDashSilhouetteTimer.Update(Time.deltaTime))
                {
                    if (TopdownActor && TopdownActor.bodyRenderer)
                    {
                        SilhouetteFx.Pool.Spawn(transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
                    }
                }
            }

            if (currentState == EState.Laser)
            {
                if (!crosshairInstance)
                {
                    // Spawned far off-screen and moved onto the target below; with no target it
                    // stays parked at (-1000, -1000).
                    crosshairInstance = Instantiate(crosshairPrefab, new Vector3(-1000, -1000), Quaternion.identity);
                }

                if (laserTarget)
                {
                    if (laserTarget.TopdownActor)
                    {
                        // Prefers the target's actor centre, falling back to its transform
                        // position.
                        crosshairInstance.transform.position = laserTarget.TopdownActor.Position_Center;
                    }
                    else
                    {
                        crosshairInstance.transform.position = laserTarget.transform.position;
                    }
                }
                else
                {
                    crosshairInstance.transform.position = new Vector3(-1000, -1000);
                }
            }
            else if (crosshairInstance)
            {
                // Removed once the state is no longer Laser.
                Destroy(crosshairInstance.gameObject);
                crosshairInstance = null;
            }
            
            // While the guard moves to the chakram spot, clients spawn sparks and afterimages at
            // their own timers.
            if (currentState == EState.Chakram && chakramState == 0)
            {
                if (chakramFxTimer.Update(Time.deltaTime) && chakramFxPrefab && TopdownActor && TopdownActor.bodyRenderer)
                {
                    var bounds = TopdownActor.bodyRenderer.sprite.bounds.size;
                    // Random point within half the sprite's bounds on each axis, then halved
                    // again, so sparks stay near the body's centre.
                    var rndPos = new Vector3(Random.Range(-bounds.x / 2, bounds.x / 2), Random.Range(-bounds.y / 2,  bounds.y / 2)) * 0.5f;
                    SpriteFx.Pool.Spawn(chakramFxPrefab, TopdownActor.Position_Center + rndPos, null);
                }
                
                if (chakramSilhouetteTimer.Update(Time.deltaTime) && TopdownActor && TopdownActor.bodyRenderer)
                {
                    SilhouetteFx.Pool.Spawn(transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
                }
            }
            
            if (currentState == EState.Chakram && chakramState >= 1)
            {
                // Blades are created at the centre point on the first frame; from the next frame
                // on they are placed from the synced angle and radius.
                if (chakrams == null)
                {
                    chakrams = new GameObject[3];
                    for (int i = 0; i < 3; i++)
                    {
                        chakrams[i] = Instantiate(chakramPrefab, chakramCenterPoint.position, Quaternion.identity);
                        chakrams[i].SetActive(true);
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        var vec = BratavexUtility.GetVector2FromAngle(currentChakramAngle + i * 120);
                        vec.y *= 0.625f;
                        chakrams[i].transform.position = chakramCenterPoint.position + (Vector3) vec * currentChakramRadius;
                    }
                }
            }
            else if (chakrams != null)
            {
                // Leaving the chakram state destroys all three blades and clears the array, so the
                // next chakram pattern creates fresh ones.
                foreach (var chakram in chakrams)
                {
                    Destroy(chakram.gameObject);
                }

                chakrams = null;
            }

            if (zoomOut)
            {
                // Zooms out to 7 over 2 only on the rising edge, and resets over 0.3 only on the
                // falling edge.
                if (!zoomOutClientside)
                {
                    zoomOutClientside = true;
                    if (GameCamera.Instance)
                    {
                        GameCamera.Instance.targetTracker.SetZoom(7, 2);    
                    }   
                }
            }
            else
            {
                if (zoomOutClientside)
                {
                    zoomOutClientside = false;
                    if (GameCamera.Instance)
                    {
                        GameCamera.Instance.targetTracker.ResetZoom(0.3f);    
                    }       
                }
            }
        }
    }

    /// <summary>
    /// Stops any running pattern and restores defaults. The hide invulnerability is undone here
    /// directly, and clearing hideInvulnerable keeps ShowAnimation from undoing it a second time.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        
        Hide(false);
        if (hideInvulnerable)
        {
            hideInvulnerable = false;
            StopInvulnerable();
            // Gives back the one canBeTarget step that HideAnimation took away.
            NetworkcanBeTarget = (sbyte) (canBeTarget + 1);
        }
        // Setting Idle stops the spin sound through the hook, and every animator condition that
        // waits for a non-pattern state can now move on.
        NetworkcurrentState = EState.Idle;
        laserAttackCount = 0;
        NetworkzoomOut = false;
        spinDashPhase = 0;
        NetworkspinDashSpeed = 0;
        // Lets a new ordered explosion start; the coroutine is stopped below.
        orderedExplosionTurnedOn = false;
        NetworkjumpAttackPhase = 0;
        // Restores normal gravity after any jump attack that set it to zero or altered it.
        TopdownRigidbody.SetGravityVelocityAndScale(0, 1);

        if (zigzagBulletCoroutine != null)
        {
            StopCoroutine(zigzagBulletCoroutine);
            zigzagBulletCoroutine = null;
        }

        if (orderedExplosionCoroutine != null)
        {
            StopCoroutine(orderedExplosionCoroutine);
            orderedExplosionCoroutine = null;
        }
        
        laserAttackIntervalTimer.SetTimer(0);

        // Clears the per-volley target lists so a later zigzag run starts empty.
        foreach (var bullet in zigzagBulletSharedTarget)
        {
            bullet.Clear();
        }
        
        // Despawns this peer's laser warnings and the jump warning; the chakram blades follow.
        foreach (var warning in laserWarnings)
        {
            if (warning)
            {
                warning.Despawn();
            }
        }
        laserWarnings.Clear();
        
        if (jumpAttackWarning)
        {
            jumpAttackWarning.Despawn();
            jumpAttackWarning = null;
        }

        if (chakrams != null)
        {
            foreach (var chakram in chakrams)
            {
                Destroy(chakram.gameObject);
            }

            chakrams = null;
        }
    }

    /// <summary>
    /// Resets the thrust animator to its entry state on clients, so a cancelled pattern's animation
    /// does not keep playing.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        if (thrustAnimator)
        {
            thrustAnimator.SetEntryState();
        }
    }

    [Server]
    public void PatternFireBall(Vector3 position)
    {
        // Ignored unless the guard is Idle; the same check guards the spin dash, zigzag, laser,
        // jump and chakram patterns.
        if (currentState != EState.Idle) return;

        fireBallPosition = position;
        NetworkcurrentState = EState.FireBall;
        // The destination is stored for FireBallAnimation on the server, and each client is told
        // to play the animation and show the target area.
        RpcFireBall(position);
    }

    [ClientRpc]
    private void RpcFireBall(Vector3 position)
    {
        fireBallAnimationTrigger.SetValue(true);
        // Marks the landing area at the destination on each client.
        Instantiate(fireBallAreaPrefab, position, Quaternion.identity);
    }

    /// <summary>
    /// On the server, spawns the fireball from the guard toward the stored position; on clients,
    /// plays a hit bounce on the body.
    /// </summary>
    public void FireBallAnimation()
    {
        if (isServer)
        {
            Bullet.Pool.Spawn(fireBallPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage(), 25, 1,
                this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.5f, transform.position,
                fireBallPosition);
        }

        if (isClient)
        {
            GetComponent<BoingToHit>().ClientBoing();
        }
    }

    /// <summary>
    /// Ends the fireball pattern on the server; FIREBALL then returns to IDLE in the animator.
    /// </summary>
    public void EndFireBallAnimation()
    {
        if (isServer)
        {
            NetworkcurrentState = EState.Idle;
        }
    }

    /// <summary>
    /// Sets up the dash with speed 0 and phase 0. Movement only starts once StartSpinDashAnimation
    /// raises the phase to 1.
    /// </summary>
    [Server]
    public void PatternSpinDash(Vector2 startSpinDirection, UnitAvatar target)
    {
        if (currentState != EState.Idle) return;
        spinDashTarget = target;
        NetworkcurrentState = EState.SpinDash;
        NetworkzoomOut = true;
        spinDashStartDirection = startSpinDirection;
        spinDashDirection = startSpinDirection;
        spinDashPhase = 0;
        NetworkspinDashSpeed = 0;
        RpcStartSpinDash(startSpinDirection);
    }
    /// <summary>
    /// Shows a 5-unit warning line from the guard's offset point along the starting direction for
    /// 0.5 seconds.
    /// </summary>
    [ClientRpc]
    public void RpcStartSpinDash(Vector2 startSpinDirection)
    {
        var pos = transform.position + jumpAttackOffset;
        AOEWarningFactory.CreateAoe_RangeAttackLine(pos, pos + (Vector3) startSpinDirection * 5, AOEWarningFactory.HostileWarningColor, 0.5f);
    }

    /// <summary>
    /// Starts the dash at half the maximum speed, and does nothing unless a spin dash is active.
    /// </summary>
    public void StartSpinDashAnimation()
    {
        if (currentState != EState.SpinDash) return;
        spinDashPhase = 1;
        NetworkspinDashSpeed = spinDashMaxSpeed * 0.5f;
    }

    /// <summary>
    /// Drops a half-damage bullet at a random point within 1.5 of the target, then tells clients to
    /// mark it and shake the camera.
    /// </summary>
    public void SpinDashWallCollide()
    {
        if (!spinDashTarget) return;
        var pos = (Vector2) spinDashTarget.transform.position + Random.insideUnitCircle * 1.5f;
        Bullet.Pool.Spawn(spinDashWallCollideBulletPrefab, pos, false, EDamageFromType.DirectAttack, "BasicAttack",
            RequestStandardDamage() * 0.5f, 0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 20, 
            pos, pos);
        RpcSpinDashWallCollide(pos);
    }

    /// <summary>
    /// Plays the wall sound if one is set, shakes the camera, and draws an ellipse warning at the
    /// bullet's position.
    /// </summary>
    [ClientRpc]
    public void RpcSpinDashWallCollide(Vector2 pos)
    {
        if (!spinDashWallCollideSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(spinDashWallCollideSoundEvent, transform.position);
        }
        GameCamera.Instance.targetTracker.CreateCameraShaking(pos, EShakeCameraType.Continous, new Vector2(0.1f, 0.1f), 0.12f, 1);
        AOEWarningFactory.CreateAoe_Ellipse(pos, pos, AOEWarningFactory.HostileWarningColor, 1.5f, 1);
    }
    
    /// <summary>
    /// Empties the shared lists, then hands the whole sequence to a coroutine kept in
    /// zigzagBulletCoroutine so CancelCurrentAction can stop it.
    /// </summary>
    [Server]
    public void PatternZigzagBullet(LibraryGuardZigzagGun[] leftGuns, LibraryGuardZigzagGun[] rightGuns)
    {
        if (currentState != EState.Idle) return;
        foreach (var bullet in zigzagBulletSharedTarget)
        {
            bullet.Clear();
        }
        NetworkcurrentState = EState.ZigzagBullet;
        zigzagBulletCoroutine = StartCoroutine(ZigzagBulletCoroutine(leftGuns, rightGuns));
    }

    /// <summary>
    /// The guard hides, raises every gun, waits 0.6 seconds, then fires zigzagBulletCount volleys
    /// 1.2 seconds apart. Each volley passes its index's shared list to every gun.
    /// </summary>
    IEnumerator ZigzagBulletCoroutine(LibraryGuardZigzagGun[] leftGuns, LibraryGuardZigzagGun[] rightGuns)
    {
        Hide(true);
        foreach (var lGun in leftGuns)
        {
            lGun.Up();
        }
        foreach (var rGun in rightGuns)
        {
            rGun.Up();
        }

        // With 7 volleys, the pattern lasts 0.6 + 7 * 1.2 + 1 = 10 seconds before the guard
        // reappears.
        yield return new WaitForSeconds(0.6f);

        for (int i = 0; i < zigzagBulletCount; i++)
        {
            foreach (var lGun in leftGuns)
            {
                lGun.Fire(this, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage() * 0.5f, 
                    3, zigzagBulletSharedTarget.SafeRandomAccess(i));    
            }
            
            foreach (var rGun in rightGuns)
            {
                rGun.Fire(this, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage() * 0.5f, 
                    3, zigzagBulletSharedTarget.SafeRandomAccess(i));    
            }
            yield return new WaitForSeconds(1.2f);
        }
        
        // Waits a final second before the guard reappears and the state returns to Idle.
        yield return new WaitForSeconds(1);
        
        Hide(false);
        
        zigzagBulletCoroutine = null;
        NetworkcurrentState = EState.Idle;
    }

    /// <summary>
    /// Splits the area into four columns and fires them in order, from left to right or right to
    /// left with equal chance.
    /// </summary>
    [Server]
    public void PatternOrderedExplosion(Vector2 bottomLeft, Vector2 topRight)
    {
        if (orderedExplosionTurnedOn) return;
        orderedExplosionTurnedOn = true;
        int count = 4;
        // With bottomLeft (0,0) and topRight (20,10), xInterval is 5. The columns are centred at x
        // 2.5, 7.5, 12.5, 17.5 at y 5, or in reverse order when starting from the right.
        float xInterval = (topRight - bottomLeft).x / count;
        
        if (Random.Range(0, 2) == 0)
        {
            var startPos = new Vector2(bottomLeft.x + (xInterval * 0.5f), (bottomLeft.y + topRight.y) * 0.5f);
            orderedExplosionCoroutine = StartCoroutine(OrderedExplosionCoroutine(count, startPos, xInterval));
        }
        else
        {
            var startPos = new Vector2(topRight.x - (xInterval * 0.5f),
                (bottomLeft.y + topRight.y) * 0.5f);
            orderedExplosionCoroutine = StartCoroutine(OrderedExplosionCoroutine(count, startPos, -xInterval));
        }
    }

    /// <summary>
    /// Waits 0.5 seconds, then starts one column every waitTime * 0.5, which is 1 second. Each
    /// column warns for 2 seconds, so consecutive warnings overlap.
    /// </summary>
    IEnumerator OrderedExplosionCoroutine(int count, Vector2 startPos, float xInterval)
    {
        yield return new WaitForSeconds(0.5f);

        for (int x = 0; x < count; x++)
        {
            var pos = startPos + new Vector2(x * xInterval, 0);
            float waitTime = 2;

            StartCoroutine(CreateOrderedExplosion(pos, waitTime));

            yield return new WaitForSeconds(waitTime * 0.5f);
        }

        // The guard flag clears after the last column is started, not after it explodes.
        orderedExplosionTurnedOn = false;
    }

    /// <summary>
    /// Warns every client with a 6 by 14 rectangle for the given time, then spawns a networked
    /// explosion of the same size.
    /// </summary>
    IEnumerator CreateOrderedExplosion(Vector2 pos, float time)
    {
        Vector2 size = new Vector2(6, 14);
        RpcCreateOrderedExplosionWarning(pos, size, time);
        yield return new WaitForSeconds(time);
        var instance = Instantiate(orderedExplosionPrefab, pos, Quaternion.identity);

        var explosion = instance.GetComponent<WideAreaExplosion>();
        // Owner, faction, half damage and size are set before NetworkServer.Spawn, so clients
        // receive them on spawn.
        explosion.Networkowner = this;
        explosion.attackFaction = GetHostileFactionLayers(EDamageFromType.DirectAttack);
        explosion.damage = RequestStandardDamage() * 0.5f;
        explosion.Networksize = size;
        NetworkServer.Spawn(instance);
    }

    [ClientRpc]
    public void RpcCreateOrderedExplosionWarning(Vector3 pos, Vector2 size, float time)
    {
        AOEWarningFactory.CreateAoe_Rectangle(pos, pos, AOEWarningFactory.HostileWarningColor, size, time);
    }
    
    /// <summary>
    /// Starts aiming beam 0 straight at the target, or at angle 0 with no target, then resets the
    /// counters and sends the warning lines.
    /// </summary>
    [Server]
    public void PatternLaser(UnitAvatar target, Vector3 moveTargetPosition)
    {
        if (currentState != EState.Idle) return;

        NetworklaserTarget = target;
        laserMoveTargetPosition = moveTargetPosition;
        NetworkcurrentState = EState.Laser;
        laserAttackCount = 0;
        laserAttackIntervalTimer.SetTimer(0);
        laserPhase = 0;
        currentLaserAimTimer = 0;
        currentLaserAimSpeed = laserAimRotateSpeed;
        if (laserTarget)
        {
            NetworklaserTargetAngle = BratavexUtility.GetAngle(laserTarget.transform.position, laserStartPoint.position);
        }
        else
        {
            NetworklaserTargetAngle = 0;
        }

        laserAttackedList.Clear();
        RpcCreateLaserWarning(laserTargetAngle);
    }

    /// <summary>
    /// Replaces any earlier warnings with one line per beam, 10 units long, lasting the move phase;
    /// Update then turns them with the aim.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserWarning(float angle)
    {
        foreach (var warning in laserWarnings)
        {
            if (warning)
            {
                warning.Despawn();
            }
        }
        laserWarnings.Clear();
        
        for (int i = 0; i < LaserDirectionCount; i++)
        {
            // Same spacing as the server's beams: angle, angle + 120 and angle + 240.
            var vec = BratavexUtility.GetVector2FromAngle(angle + i * 360f / LaserDirectionCount);
            laserWarnings.Add(AOEWarningFactory.CreateAoe_RangeAttackLine((Vector2) laserStartPoint.position,
                (Vector2) laserStartPoint.position + vec.normalized * 10,
                AOEWarningFactory.HostileWarningColor, laserPhaseTimer.time));
        }
    }

    /// <summary>
    /// The base count gains one below half health, and below 10% it may gain another with about
    /// even chance. With count 2 and health at 5%, that gives 3 or 4 jumps.
    /// </summary>
    [Server]
    public void PatternJumpAttack(int count, UnitAvatar target)
    {
        if (currentState != EState.Idle) return;

        jumpAttackCount = count;

        if (HpRatio < 0.5f)
        {
            jumpAttackCount++;
        }

        if (HpRatio < 0.1f && Random.Range(0f, 1f) > 0.5f)
        {
            jumpAttackCount++;
        }
        
        currentJumpAttackCount = 0;
        NetworkcurrentState = EState.JumpAttack;
        NetworkjumpAttackPhase = 0;
        jumpAttackTarget = target;

        // Without a target the guard jumps in place.
        if (jumpAttackTarget)
        {
            jumpTargetPosition = jumpAttackTarget.transform.position;
        }
        else
        {
            jumpTargetPosition = transform.position;
        }
        
        // Gravity velocity and scale start at zero before the sequence, because phase 1 sets Y
        // directly rather than relying on gravity.
        TopdownRigidbody.SetGravityVelocityAndScale(0, 0);
    }

    /// <summary>
    /// Starts the rise on the server, and only while a jump attack is active; on clients it changes
    /// nothing.
    /// </summary>
    public void JumpAttackUpAnimation()
    {
        if (currentState != EState.JumpAttack) return;
        if (isServer)
        {
            NetworkjumpAttackPhase = 1;
        }
    }

    /// <summary>
    /// Replaces any earlier warning with a windmill area sized from the fire data's first
    /// projectile; Update keeps it above the guard.
    /// </summary>
    [ClientRpc]
    public void RpcCreateJumpAttackWarning(float time)
    {
        if (jumpAttackWarning)
        {
            jumpAttackWarning.Despawn();
        }

        var size = jumpAttackFireData.GetProjectileSize(0);
        var pos = transform.position + jumpAttackOffset;
        jumpAttackWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(pos, size, 0, time, 0, AOEWarningFactory.HostileWarningColor);
    }
    /// <summary>
    /// Shows the landing swing and an impact shake on each client.
    /// </summary>
    [ClientRpc]
    public void RpcJumpAttackSwingFx()
    {
        var pos = transform.position + jumpAttackOffset;
        jumpAttackFireData.CreateSwingFx(false, transform, pos, Vector3.zero, 1, -1, 0);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0, 0.5f), 0.2f, 1);
    }

    [Server]
    public void Hide(bool hide)
    {
        NetworkhideTeleport = hide;
    }

    /// <summary>
    /// Runs on every peer and turns off the body, shadow and rigidbody. Only the server changes
    /// invulnerability and targetability, and only once per hide.
    /// </summary>
    public void HideAnimation()
    {
        TopdownActor.bodyRenderer.enabled = false;
        TopdownActor.Shadow.gameObject.SetActive(false);
        TopdownRigidbody.enabled = false;

        if (isServer && !hideInvulnerable)
        {
            hideInvulnerable = true;
            StartInvulnerable();
            NetworkcanBeTarget = (sbyte) (canBeTarget - 1);
        }
    }

    /// <summary>
    /// Turns the body, shadow and rigidbody back on; the server restores the hide bookkeeping if it
    /// is still pending.
    /// </summary>
    public void ShowAnimation()
    {
        TopdownActor.bodyRenderer.enabled = true;
        TopdownActor.Shadow.gameObject.SetActive(true);
        TopdownRigidbody.enabled = true;

        if (isServer && hideInvulnerable)
        {
            hideInvulnerable = false;
            StopInvulnerable();
            NetworkcanBeTarget = (sbyte) (canBeTarget + 1);
        }
    }

    /// <summary>
    /// Resets radius, angle and blade state so the server's Update starts the move toward
    /// targetPosition.
    /// </summary>
    [Server]
    public void PatternChakram(Vector3 targetPosition)
    {
        if (currentState != EState.Idle) return;
        
        NetworkcurrentState = EState.Chakram;
        chakramTargetPosition = targetPosition;
        NetworkcurrentChakramRadius = 0;
        NetworkcurrentChakramAngle = 0;
        NetworkchakramState = 0;
    }

    /// <summary>
    /// Only phase 2 acts: it hides the body, spawns the big effect, shakes the camera and releases
    /// the fragments. Each component is checked before use.
    /// </summary>
    private void OnTrueDiePhaseChanged(int oldValue, int newValue)
    {
        if (newValue == 2)
        {
            if (TopdownActor.bodyRenderer)
            {
                TopdownActor.bodyRenderer.enabled = false;
            }

            if (TopdownActor.Shadow)
            {
                TopdownActor.Shadow.gameObject.SetActive(false);
            }

            if (TopdownRigidbody)
            {
                TopdownRigidbody.enabled = false;
            }

            if (trueDieBigFxPrefab)
            {
                SpriteFx.Pool.Spawn(trueDieBigFxPrefab, transform.position);
            }

            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.2f, 0.2f), 0.2f, 1);

            foreach (var item in trueDiePartsObject)
            {
                if (item)
                {
                    item.gameObject.SetActive(true);
                    // Unparenting leaves the fragments in the world where they are, independent of
                    // this unit.
                    item.transform.SetParent(null);
                }
            }
        }
    }

    /// <summary>
    /// Any state other than SpinDash stops the spin sound, and entering Chakram plays its start
    /// sound once.
    /// </summary>
    private void OnCurrentStateChanged(EState oldValue, EState newValue)
    {
        if (newValue == EState.SpinDash)
        {
            if (spinDashSoundEmitter)
            {
                spinDashSoundEmitter.Play();
            }
        }
        else
        {
            if (spinDashSoundEmitter)
            {
                spinDashSoundEmitter.Stop();
            }
        }

        if (newValue == EState.Chakram)
        {
            // 시작 소리
            if (!chakramStartSoundEvent.IsNull)
            {
                RuntimeManager.PlayOneShot(chakramStartSoundEvent, transform.position);
            }
        }
    }

    /// <summary>
    /// Spawns the show effect when hiding ends and the hide effect when it begins, at the guard's
    /// current position.
    /// </summary>
    private void OnHideTeleportChanged(bool oldValue, bool newValue)
    {
        if (!newValue)
        {
            if (showFxPrefab)
            {
                SpriteFx.Pool.Spawn(showFxPrefab, transform.position, null);
            }
        }
        else
        {
            if (hideFxPrefab)
            {
                SpriteFx.Pool.Spawn(hideFxPrefab, transform.position);
            }
        }
    }

    /// <summary>
    /// Values are synced through currentState; most patterns set it back to Idle when they end, and
    /// so does CancelCurrentAction.
    /// </summary>
    public enum EState
    {
        Idle = 0,
        ZigzagBullet = 1,
        Laser = 2,
        SpinDash = 3,
        JumpAttack = 4,
        Chakram = 5,
        FireBall = 6,
    }
}
