/*
 * Runs a networked two-phase boss on the server and mirrors its visuals to clients through
 * ClientRpc calls. Each public Start* method stores a target and starts a coroutine that sets
 * CurrentAction and sends RpcSetAnimationTrigger indices. Those indices set the Trigger fields
 * that the transition table from SetAnimationTransition reads. Coroutines then wait until
 * AttackReadyEndAnimation or AttackAnimation invokes onPatternReady or onPatternAttack. Tentacle
 * patterns only queue TentaclePointData entries, and Update turns each due entry into a bullet or
 * a persistent tentacle. CancelCurrentAction clears server state, and OnRpcCancelCurrentAction
 * clears triggers, warnings and effects on clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class Unit_Askard : UnitAvatar
{
    /// <summary>
    /// Spawn position, captured in Start. The laser pattern fast-moves back to it when it ends.
    /// </summary>
    private Vector3 defaultPosition = Vector3.zero;
    /// <summary>
    /// Synced anchor for the point pattern. Each dash target is clamped to within 11 units
    /// horizontally and 5.5 units vertically of this point.
    /// </summary>
    [SyncVar] public Vector3 centerPoint = Vector3.zero;
    public Vector3 NetworkcenterPoint { get => centerPoint; set => centerPoint = value; }

    /// <summary>
    /// The pattern the server is currently running. The fill and wave coroutines stop after a wait
    /// if the value has changed, and CancelCurrentAction resets it to None.
    /// </summary>
    public enum EAction
    {
        None,
        Darkness,
        Tentacle_Delay,
        Tentacle_Point,
        Tentacle_Line,
        Tentacle_Fill,
        Tentacle_Wave,
        HomingBullet,
        LaserBullet,
        stompAttack,
        SimpleBullet
    }

    /// <summary>
    /// Set by every pattern coroutine when it starts, and set back to None when it finishes or is
    /// cancelled.
    /// </summary>
    public EAction CurrentAction { get; private set; }

    /// <summary>
    /// Synced flag that lets the animation leave the plain IDLE state for the phase 1 or phase 2
    /// idle state.
    /// </summary>
    [SyncVar] public bool isBattlePhase;
    public bool NetworkisBattlePhase { get => isBattlePhase; set => isBattlePhase = value; }
    /// <summary>
    /// Synced phase counter, raised only by PhaseUp. Values 0, 1 and 2 pick attack counts and
    /// spreads, and 2 switches the animations to the PHASE_2 set. Any other value falls into the
    /// switch defaults.
    /// </summary>
    [SyncVar] public int currentPhase;

    /// <summary>
    /// Clients set these triggers in RpcSetAnimationTrigger, and the transition criteria poll them.
    /// OnRpcCancelCurrentAction resets every attack trigger but leaves the battle-start, staff and
    /// phase-up triggers alone.
    /// </summary>
    private Trigger battleStartTrigger = new Trigger();
    private Trigger attackReadyTrigger = new Trigger();
    private Trigger attackDoingTrigger = new Trigger();
    private Trigger rangeAttackTrigger = new Trigger();
    private Trigger laserAttackTrigger = new Trigger();
    private Trigger laserFireTrigger = new Trigger();
    private Trigger laserEndTrigger = new Trigger();
    private Trigger stompAttackTrigger = new Trigger();
    private Trigger stompStartTrigger = new Trigger();
    private Trigger attackDoingCycleTrigger = new Trigger();
    private Trigger attackDoingCycleEndTrigger = new Trigger();
    private Trigger attackSecondTrigger = new Trigger();
    private Trigger summonStaffTrigger = new Trigger();
    private Trigger phaseUpTrigger = new Trigger();

    [Header("Askard")]
    public Collider2D col;
    /// <summary>
    /// Synced flag that holds the animation in PHASE_2_DARKNESS. Clearing it moves the animation on
    /// to PHASE_2_DARKNESS_END.
    /// </summary>
    [SyncVar] public bool isRuningDarknessAnimation;
    /// <summary>
    /// Synced flag set by StartDead. While it is true the animation sits in the die loop, and
    /// DeadLoopEnd clears it to reach PHASE_2_DIE_END.
    /// </summary>
    [SyncVar] public bool isRuningDyingAnimation;
    /// <summary>
    /// Shared result buffer for the CircleCastNonAlloc tile checks. Only the first five hits of a
    /// cast are examined.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[5];

    /// <summary>
    /// Single-use continuations. A waiting pattern coroutine sets one, and AttackReadyEndAnimation
    /// or AttackAnimation invokes it and then clears it.
    /// </summary>
    private Action onPatternReady;
    private Action onPatternAttack;
    /// <summary>
    /// Built up with += by StartPhaseUp, then run and cleared by PhaseUpEnd.
    /// </summary>
    private Action onPhaseUpEnd;

    [Header("Fx")]
    public GameObject phaseChangeFxPrefab;
    public GameObject ImpactFxPrefab;

    public GameObject hoveringFxPrefab;
    public GameObject hoveringDustFxPrefab;
    /// <summary>
    /// Paces the hovering dust. Update feeds it scaled time, so it fires every 0.2 s at rest and
    /// every 0.05 s while moving with the default multiplier of 4.
    /// </summary>
    public Timer hoveringDustFxTimer = new Timer(0.2f);
    /// <summary>
    /// hoveringFxPointIndex indexes these offset lists and only ever takes the values 0 and 1. Each
    /// list therefore needs at least two entries.
    /// </summary>
    public List<Vector3> hoveringDustFxPoints_L = new List<Vector3>();
    public List<Vector3> hoveringDustFxPoints_R = new List<Vector3>();
    /// <summary>
    /// Server-side flag that enables the dust effect. The darkness, stomp and death sequences turn
    /// it off, and the ends of darkness and stomp turn it back on.
    /// </summary>
    private bool isHovering;
    private int hoveringFxPointIndex;

    public GameObject attackFxPrefab;
    public GameObject smallAttackFxPrefab;
    public GameObject rangeAttackFxPrefab;
    public GameObject secondAttackFxPrefab;
    public GameObject attackPointFxPrefab;
    public GameObject attackPointCycleFxPrefab;
    public GameObject attackPointDoingFxPrefab;
    public GameObject selectedAttackFxPrefab;

    /// <summary>
    /// Client-side handle to the attack effect that follows the boss. RpcRemoveAttackFx despawns
    /// it.
    /// </summary>
    private SpriteFx curAttackFx;

    // Fast Move
    private float curFastMoveSpeed;
    /// <summary>
    /// Fast-move tuning. Each frame's speed is the remaining 10% lerp step times curFastMoveSpeed,
    /// with fastMoveMinimumSpeed as the lower bound.
    /// </summary>
    [Header("Fast Move")]
    public float fastMoveSpeed = 60f;
    public float fastMoveMinimumSpeed = 1f;
    public float fastMoveHoveringFxTimeMult = 4f;
    public Material fastMoveMaterial;
    public Timer movingFxTimer = new Timer(0.1f);
    /// <summary>
    /// Wind-up before a fast move. StartFastMove resets it, and the boss does not move until it
    /// completes, unless ChangeFastMoveInfo skips it.
    /// </summary>
    public Timer movingDelayTimer = new Timer(0.25f, false, false);
    private Vector3 curMovePoint;
    private Action onEndFastMove;
    public bool IsMoving { get; private set; }

    // Tentacle
    private List<TentaclePointData> tentaclePointDataList = new List<TentaclePointData>();
    /// <summary>
    /// Persistent tentacle spawned for each queued point marked as remain. It is networked and kept
    /// in tentacleList until it is broken.
    /// </summary>
    public AskardTentacle tentaclePrefab;
    [Header("Tentacle")]
    public List<GameObject> tentacleBulletPrefabs = new List<GameObject>();
    public GameObject tentacleWarningFxPrefab;
    /// <summary>
    /// Maximum random sideways offset applied to each point in the fill and wave patterns.
    /// </summary>
    public float tentacleOffset = 0.6f;
    public Vector3 tentacleAttackPoint;
    /// <summary>
    /// Extents measured from each registered line transform. A vertical line (dir 0) runs from top
    /// to bottom, and a horizontal line runs from right to left.
    /// </summary>
    public float tentacleAreaTop = 7f;
    public float tentacleAreaBottom = 6f;
    public float tentacleAreaLeft = 11f;
    public float tentacleAreaRight = 11f;
    /// <summary>
    /// Queued points closer than this to the boss are never chosen as remain tentacles.
    /// </summary>
    public float noRemainTentacleRadius = 2f;
    /// <summary>
    /// Tentacles spawned from remain points. CancelCurrentAction and the darkness pattern break all
    /// of them and empty the list.
    /// </summary>
    List<AskardTentacle> tentacleList = new List<AskardTentacle>();
    public float homingBulletWarningTime = 1f;
    /// <summary>
    /// Client-side ellipse warnings for the homing ring. They are replaced on each cast and
    /// despawned on cancel.
    /// </summary>
    List<UI_AOEWarning> homingWarningInstances = new List<UI_AOEWarning>();

    [Header("Tentacle Pattern : Point")]
    public float tentaclePointDistance = 1.5f;
    public float tentaclePointMoveDelay = 0.5f;
    public float tentaclePointAttackDelay = 0.2f;
    /// <summary>
    /// Upper limit, in degrees, of the random angular spread. The spread grows with each step in
    /// the point and line patterns.
    /// </summary>
    public float tentaclePointRandomAngle = 5f;

    [Header("Tentacle Pattern : Line")]
    public float tentacleLineDelay = 0.2f;
    public float tentacleLineMoveDelay = 0.2f;
    /// <summary>
    /// Length of each step of the line path. tentacleLineDistance is the sideways offset of the
    /// side rows.
    /// </summary>
    public float tentacleLineMoveLength = 1.5f;
    public float tentacleLineDistance = 0.75f;
    /// <summary>
    /// Target position captured when an attack animation fires. Phase 2 fill uses it to choose the
    /// line nearest the target.
    /// </summary>
    private Vector3 savedTargetPosition = Vector3.zero;

    [Header("Tentacle Pattern : Fill")]
    public int tentacleCountFillLine = 7;
    public int tentacleCountFillLine_H = 16;
    public float tentacleFillDelay = 1f;
    /// <summary>
    /// One list of line transforms per SetTentacleLine call. The fill pattern indexes it with dir 0
    /// or 1, so two sets must be registered before a fill starts.
    /// </summary>
    private List<List<Transform>> tentacleFillLines = new List<List<Transform>>();

    [Header("Tentacle Pattern : Wave")]
    public int tentacleCountWaveLine = 7;
    public int tentacleCountWaveLine_H = 16;
    public float tentacleWaveDelay = 0.25f;
    /// <summary>
    /// The even-indexed (A) and odd-indexed (B) halves of each registered line set, used by the
    /// wave pattern.
    /// </summary>
    private List<List<Transform>> tentacleWaveLines_A = new List<List<Transform>>();
    private List<List<Transform>> tentacleWaveLines_B = new List<List<Transform>>();

    [Header("Homing Bullet")]
    public GameObject homingBulletPrefab;
    public GameObject bulletCreateFxPrefab;

    [Header("Laser Bullet")]
    public GameObject laserBulletPrefab;
    public GameObject laserReadyFxPrefab;
    public Transform laserReadyFxPoint;
    private SpriteFx laserReadyFx;
    /// <summary>
    /// Laser timing. After arriving, the boss waits laserFireWaitTime, then laserWarningTime minus
    /// 0.25 s, then locks its aim and waits 0.25 s more before firing.
    /// </summary>
    public float laserFireWaitTime = 2f;
    public float laserMoveWaitTime = 2f;
    public float laserWarningTime = 1f;
    /// <summary>
    /// The sweep starts laserStartAngle to one side of the aim and ends the same angle to the other
    /// side, which is 240 degrees with the default of 120.
    /// </summary>
    public float laserStartAngle = 120f;
    /// <summary>
    /// Angular acceleration of the sweep in degrees per second squared. The sweep speed starts at
    /// zero and grows every frame.
    /// </summary>
    public float laserMoveSpeedAngle = 200f;
    /// <summary>
    /// Anchor points the laser pattern picks from. A point's index in this list is also the key
    /// used for its warning effects.
    /// </summary>
    public List<Transform> laserPoints = new List<Transform>();
    /// <summary>
    /// Client-side warning objects grouped by laser point index. They are created by
    /// RpcCreateLaserWarning(int), fired in bulk, and destroyed on cancel.
    /// </summary>
    Dictionary<int, List<AskardLaserWarning>> laserWarnings = new Dictionary<int, List<AskardLaserWarning>>();
    public AskardLaserWarning laserWarningPrefab;
    BulletMoveModule_Laser curLaser;
    UI_AOEWarning_MeleeAttackLine laserWarningInstance;
    /// <summary>
    /// Until this is true, Update keeps rotating laserWarningInstance toward the current look
    /// position.
    /// </summary>
    [SyncVar] public bool laserTargetLocked;

    Vector3 laserTargetPoint = Vector3.zero;
    /// <summary>
    /// Records whether the fly state was switched on, so SetFlyState(false) is called only after
    /// SetFlyState(true).
    /// </summary>
    private bool isFlying;

    // Stomp
    [Header("Stomp")] 
    public MeleeCollision stompCollisionPrefab;
    public GameObject stompReadyFxPrefab;
    public GameObject stompReadyBackFxPrefab;
    public GameObject stompFxPrefab;
    private SpriteFx stompReadyFx;
    private SpriteFx stompReadyBackFx;
    public Transform stompReadyFxPoint;
    public Transform stompFxPoint;
    /// <summary>
    /// How long the boss hangs at stomp height before it drops.
    /// </summary>
    public float stompWaitTime = 2f;
    /// <summary>
    /// Written into the z component of the position passed to ReqSetPosition when the boss lifts
    /// off for the stomp.
    /// </summary>
    public float stompPosition = 4f;
    public float stompPositionAccelSpeed = 5f;
    /// <summary>
    /// Number of bullets in the ring fired on landing, spaced 360/stompBulletCount degrees apart.
    /// </summary>
    public int stompBulletCount = 8;
    /// <summary>
    /// Stomp progress: 0 before lift-off, 1 while lifted with gravity off, 2 after landing.
    /// Cancelling during 1 restores gravity.
    /// </summary>
    private int stompPhase = 0;
    public GameObject stompBulletPrefab;

    // Darkness
    public GameObject darknessLineBulletPrefab;
    public GameObject darknessCenterBulletPrefab;
    [Header("Darkness")]
    public float darknessLineBulletTime = 5f;
    /// <summary>
    /// Final darkness volley: the gap between paired lines, the half-width of the clear gap at the
    /// centre, and the spawn delay between pairs.
    /// </summary>
    public float lastLineDistance = 1.5f;
    public float lastLineCenterArea = 1.5f;
    public float lastLineDelay = 0.2f;
    /// <summary>
    /// Synced point the darkness pattern moves to. The camera locks 2 units below it, and the
    /// darkness bounds are measured from it.
    /// </summary>
    [SyncVar] public Vector3 darknessTeleportPoint = Vector3.zero;
    public Vector3 NetworkdarknessTeleportPoint { get => darknessTeleportPoint; set => darknessTeleportPoint = value; }
    private Coroutine curDarknessCoroutine;
    Trigger darknessAnimationTrigger = new Trigger();
    /// <summary>
    /// Target of the current pattern. It is used for aiming and for leading shots.
    /// </summary>
    Transform currentTarget;

    // Tentacle Pattern
    Vector2 remainArea_lb;
    /// <summary>
    /// Rectangle, together with remainArea_lb, that a queued point must lie inside to be chosen as
    /// a remain tentacle. SetTentacleRemainArea sets both corners.
    /// </summary>
    Vector2 remainArea_rt;
    /// <summary>
    /// Handle of the running tentacle, homing, laser or stomp coroutine. CancelCurrentAction stops
    /// it.
    /// </summary>
    private Coroutine currentPatternCoroutine;

    [Header("Damage Multiplier")]
    public float tentacleDamage = 1f;
    public float tentacleMeleeDamage = 1f;
    public float tentacleRangeDamage = 1f;
    public float darknessLaserDamage = 1f;
    public float darknessCenterBulletDamage = 1f;
    public float homingBulletDamage = 1f;
    public float laserBulletDamage = 1f;
    public float stompDamage = 1f;
    public float stompCircleDamage = 1f;

    [Header("Impact")]
    public NewWeaponFireData impactFireData;

    [Header("Sound")]
    public StudioEventEmitter fill_SoundEvent;
    public StudioEventEmitter wave_SoundEvent;
    public StudioEventEmitter Line_SoundEvent;
    public StudioEventEmitter point_SoundEvent;
    public StudioEventEmitter move_SoundEvent;

    /// <summary>
    /// Replaces the laser anchors. Changing their order changes which warning index belongs to
    /// which anchor.
    /// </summary>
    public void SetLaserPoints(Transform[] points)
    {
        laserPoints.Clear();
        laserPoints.AddRange(points);
    }

    /// <summary>
    /// In the editor, draws every queued tentacle point that has not spawned yet.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.black;

        foreach (var i in tentaclePointDataList)
        {
            Gizmos.DrawWireSphere(i.point, 0.25f);
        }
    }

    /// <summary>
    /// A queued tentacle position with its own countdown. When the countdown elapses, Update spawns
    /// a bullet, or a persistent tentacle if SetRemain was called.
    /// </summary>
    private class TentaclePointData
    {
        public Vector3 point;
        private Timer delayTimer;

        public bool IsRemain { get; private set; }

        /// <summary>
        /// The delay defaults to 0.35 s. The patterns pass staggered values so points appear in
        /// sequence, or 0 for fill and wave lines.
        /// </summary>
        public TentaclePointData(Vector3 point, float time = 0.35f)
        {
            this.point = point;
            this.delayTimer = new Timer(time);
        }

        public void SetRemain()
        {
            IsRemain = true;
        }

        /// <summary>
        /// Advances the countdown. Update treats a true result as the moment to spawn and then
        /// removes the entry.
        /// </summary>
        public bool Update(float deltaTime)
        {
            return delayTimer.Update(deltaTime);
        }
    }

    /// <summary>
    /// Builds the animation state graph. Each entry gives a source state, a target state and a
    /// predicate over the synced flags or the triggers. Phase 1 and phase 2 use matching sets of
    /// attack states.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = new List<FSMTransitionMetadata>();
        // Dying can be entered from IDLE, PHASE_1_IDLE and PHASE_2_IDLE, and from no other state.
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));

        // IDLE
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase < 2; }), false));
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase == 2; }), false));
        // Lets phase 1 idle jump straight to phase 2 idle once currentPhase reaches 2, even
        // without the staff and phase-up states.
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase == 2; }), false));

        // START
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_1_START",
            new FSMTransitionCriteria(() => { return battleStartTrigger.IsTriggered(); }), false));
        // PHASE_1_START always returns to PHASE_1_IDLE, like every other entry whose predicate is
        // simply true.
        list.Add(new FSMTransitionMetadata("PHASE_1_START", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // ATTACK
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
        // From READY the animation branches to DOING (trigger index 3, used by line, fill and
        // wave) or to DOING_CYCLE (index 1, used by the point pattern).
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_READY", "PHASE_1_ATTACK_DOING",
            new FSMTransitionCriteria(() => { return attackDoingTrigger.IsTriggered(); }), true));
        
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_READY", "PHASE_1_ATTACK_DOING_CYCLE",
            new FSMTransitionCriteria(() => { return attackDoingCycleTrigger.IsTriggered(); }), true));
        // The cycle state loops until index 2 arrives, which the point pattern sends after its
        // dash.
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING_CYCLE", "PHASE_1_ATTACK_DOING_CYCLE_END",
            new FSMTransitionCriteria(() => { return attackDoingCycleEndTrigger.IsTriggered(); }), false));
        
        
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING", "PHASE_1_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING_CYCLE_END", "PHASE_1_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));

        // The second attack is entered from idle (index 4). The line pattern uses it on odd
        // counts, with no ready phase.
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_ATTACK_SECOND",
            new FSMTransitionCriteria(() => { return attackSecondTrigger.IsTriggered(); }), false));
        // After an attack ends, a pending ready or second trigger chains the next attack directly.
        // Otherwise the animation drops back to idle.
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_END", "PHASE_1_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_END", "PHASE_1_ATTACK_SECOND",
            new FSMTransitionCriteria(() => { return attackSecondTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_END", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_SECOND", "PHASE_1_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_SECOND", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // RANGE ATTACK
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_RANGEATTACK",
            new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
        // The ranged attack, index 5, is used by the homing pattern and returns straight to idle.
        list.Add(new FSMTransitionMetadata("PHASE_1_RANGEATTACK", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // LASER
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_LASER_BEGIN",
            new FSMTransitionCriteria(() => { return laserAttackTrigger.IsTriggered(); }), false));
        // The laser animation goes from begin to loop, then holds the loop until index 11
        // (laserEndTrigger) arrives after the sweep.
        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_BEGIN", "PHASE_1_LASER_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_LOOP", "PHASE_1_LASER_END",
            new FSMTransitionCriteria(() => { return laserEndTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_END", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // STOMP
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_WAVE_BEGIN",
            new FSMTransitionCriteria(() => { return stompAttackTrigger.IsTriggered(); }), false));
        // Stomp animation: index 12 begins it, index 13 starts the fall, and landing follows as
        // soon as the rigidbody reports it is grounded.
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_BEGIN", "PHASE_1_WAVE_FALL",
            new FSMTransitionCriteria(() => { return stompStartTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_FALL", "PHASE_1_WAVE_LANDING",
            new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_LANDING", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), false));
        
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));

        // PHASE_CHANGE
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_SUMMONSTAFF",
            new FSMTransitionCriteria(() => { return summonStaffTrigger.IsTriggered(); }), false));
        // Phase change: index 6 summons the staff, the staff idle state waits for index 7, and the
        // phase-up state ends in PHASE_2_IDLE.
        list.Add(new FSMTransitionMetadata("PHASE_1_SUMMONSTAFF", "PHASE_1_STAFFIDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_STAFFIDLE", "PHASE_1_PHASEUP",
            new FSMTransitionCriteria(() => { return phaseUpTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_PHASEUP", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // Phase 2 attack states mirror the phase 1 graph, using the same triggers.
        list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_READY", "PHASE_2_ATTACK_DOING",
            new FSMTransitionCriteria(() => { return attackDoingTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_READY", "PHASE_2_ATTACK_DOING_CYCLE",
            new FSMTransitionCriteria(() => { return attackDoingCycleTrigger.IsTriggered(); }), true));
        
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_DOING_CYCLE", "PHASE_2_ATTACK_DOING_CYCLE_END",
            new FSMTransitionCriteria(() => { return attackDoingCycleEndTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_DOING", "PHASE_2_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_DOING_CYCLE_END", "PHASE_2_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_ATTACK_SECOND",
            new FSMTransitionCriteria(() => { return attackSecondTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_END", "PHASE_2_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_END", "PHASE_2_ATTACK_SECOND",
            new FSMTransitionCriteria(() => { return attackSecondTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_END", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_SECOND", "PHASE_2_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_SECOND", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_RANGEATTACK",
            new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_RANGEATTACK", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // The darkness state follows the synced flag rather than a trigger, so clients enter and
        // leave it as the flag changes.
        list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_DARKNESS",
            new FSMTransitionCriteria(() => { return isRuningDarknessAnimation; }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_DARKNESS", "PHASE_2_DARKNESS_END",
            new FSMTransitionCriteria(() => { return !isRuningDarknessAnimation; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_DARKNESS_END", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));
        
        // The death plays once, then loops until DeadLoopEnd clears isRuningDyingAnimation.
        list.Add(new FSMTransitionMetadata("PHASE_2_DIE", "PHASE_2_DIE_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_DIE_LOOP", "PHASE_2_DIE_END",
            new FSMTransitionCriteria(() => { return !isRuningDyingAnimation; }), false));

        return list;
    }

    protected override void Start()
    {
        base.Start();
        // Remembers the spawn point so the laser pattern has a place to return to.
        defaultPosition = transform.position;
    }
    
    [ClientRpc]
    public void RpcCreateHoveringDust(int index)
    {
        // Spawns a mirrored pair of dust effects at the given index, facing right on the right
        // side and left on the left side.
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_R[index]).Direction = 1f;
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_L[index]).Direction = -1f;
    }

    [ClientRpc]
    public void RpcCreateTentacleFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(tentacleWarningFxPrefab, pos);
    }

    [ClientRpc]
    public void RpcCreateSilFx()
    {
        // Leaves a fading afterimage of the current body sprite, used while a fast move covers
        // distance.
        SilhouetteFx.Pool.Spawn(transform.position + Vector3.up * 0.001f)
            .SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
    }

    protected override void Update()
    {
        base.Update();

        // This part runs on every instance, clients included, before the server check. It keeps
        // the laser warning aimed at the look position until the aim is locked.
        if (laserWarningInstance && !laserTargetLocked)
        {
            var delta = (Vector3)CurrentLookingPosition - laserReadyFxPoint.position;
            laserWarningInstance.SetAngle(BratavexUtility.GetAngleFromVector(delta.normalized));
        }

        if (!isServer)
            return;

        if (isHovering)
        {
            // While moving, the dust timer runs four times faster by default, so dust appears more
            // often during dashes.
            if (hoveringDustFxTimer.Update(
                    Time.deltaTime * (!IsMoving ? 1f : fastMoveHoveringFxTimeMult)))
            {
                RpcCreateHoveringDust(hoveringFxPointIndex);
                hoveringFxPointIndex++;
                // Alternates between dust point pairs 0 and 1.
                hoveringFxPointIndex %= 2;
            }
        }

        // Ticks every queued tentacle point. A due point shows a warning effect on clients and
        // then becomes either a tentacle or a bullet.
        if (tentaclePointDataList.Count > 0)
        {
            for (var i = 0; i < tentaclePointDataList.Count; i++)
            {
                var data = tentaclePointDataList[i];

                if (data.Update(Time.deltaTime))
                {
                    var data2 = tentaclePointDataList[i];
                    RpcCreateTentacleFx(data2.point);
                    if (data2.IsRemain)
                    {
                        // Remain points become networked tentacles parented to the boss's parent.
                        // Each gets separate melee and ranged damage and an owner AI taken from
                        // this object.
                        var ten = Instantiate(tentaclePrefab, data2.point, Quaternion.identity, transform.parent);
                        NetworkServer.Spawn(ten.gameObject);
                        ten.ownerAI = GetComponent<UnitAI_BossBasic>();
                        ten.SetDamage(RequestStandardDamage() * tentacleMeleeDamage,
                            RequestStandardDamage() * tentacleRangeDamage);
                        tentacleList.Add(ten);
                    }
                    else
                    {
                        // Other points fire a single bullet from a randomly chosen prefab, with
                        // its start and end set to the same point.
                        var bullet = Bullet.Pool.Spawn(
                            tentacleBulletPrefabs[Random.Range(0, tentacleBulletPrefabs.Count)],
                            data2.point,
                            false, EDamageFromType.DirectAttack, "BasicAttack",
                            RequestStandardDamage() * tentacleDamage,
                            25,
                            5f,
                            this,
                            GetHostileFactionLayers(), 0f, data2.point, data2.point);

                        bullet.SetOwner(this);
                    }

                    // Decrementing i after RemoveAt keeps the loop from skipping the entry that
                    // shifts into the freed slot.
                    tentaclePointDataList.RemoveAt(i--);
                }
            }
        }

        if (IsMoving)
        {
            // During the wind-up nothing moves. The frame the timer completes, the move sound
            // plays once.
            if (!movingDelayTimer.Check())
            {
                if (movingDelayTimer.Update(Time.deltaTime))
                {
                    RpcPlayMoveSoundEvent();
                }
            }
            else
            {
                var delta = curMovePoint - transform.position;

                // Afterimages spawn every 0.1 s, but only while more than 0.5 units remain.
                if (delta.magnitude > 0.5f)
                {
                    if (movingFxTimer.Update(Time.deltaTime))
                    {
                        RpcCreateSilFx();
                    }
                }

                // The step is 10% of the remaining distance, and speed is that length times
                // curFastMoveSpeed, clamped below by fastMoveMinimumSpeed. Example: 5 units away
                // at speed 60 gives 0.5 × 60 = 30 units/s. At 0.8 away it gives 4.8 units/s, so
                // the boss slows as it closes in.
                var move = (Vector3.Lerp(transform.position, curMovePoint,
                    0.1f) - transform.position);

                TopdownRigidbody.RequestMove((move.normalized *
                                              Mathf.Clamp(move.magnitude * curFastMoveSpeed, fastMoveMinimumSpeed,
                                                  float.MaxValue) *
                                              Time.deltaTime));

                // Arrival is declared within 0.75 units, and EndFastMove then runs the stored
                // callback.
                if (delta.magnitude <= 0.75f)
                {
                    EndFastMove();
                }
            }
        }
    }

    /// <summary>
    /// Server-side reset of any running pattern. It turns off flying and tile pass-through, drops
    /// queued points, breaks tentacles, removes the laser and bullets, stops the pattern coroutine,
    /// and clears the callbacks so a late animation event does nothing.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        if (isFlying)
        {
            TopdownRigidbody.SetFlyState(false);
        }
        isFlying = false;
        TopdownRigidbody.canMoveThroughTileLayer = false;

        laserTargetLocked = false;

        if (IsMoving)
        {
            // Uses the forced end so the cancelled pattern's end callback never runs.
            ForceEndFastMove();
        }

        // Dropping queued points prevents spawns from a pattern that was already cancelled.
        tentaclePointDataList.Clear();

        foreach (var i in tentacleList)
        {
            if (i != null)
                i.BreakForce();
        }

        tentacleList.Clear();

        // The laser is destroyed only if its bullet is still spawned, since it may already have
        // despawned after its sweep.
        if (curLaser && curLaser.Bullet.IsSpawned)
        {
            curLaser.Bullet.DestroySelf();
        }

        curLaser = null;
        DespawnAllBullet();

        if (currentPatternCoroutine != null)
        {
            StopCoroutine(currentPatternCoroutine);
            currentPatternCoroutine = null;
        }

        // Only a stomp cancelled while lifted (phase 1) needs repair: gravity scale goes back to 1
        // and hovering resumes. Other phases need nothing.
        switch (stompPhase)
        {
            case 1:
                stompPhase = 0;
                TopdownRigidbody.SetGravityVelocityAndScale(0f, 1f);
                isHovering = true;
                break;
        }
    
        selectedAttackFxPrefab = null;
        onPatternReady = null;
        onPatternAttack = null;
        CurrentAction = EAction.None;

        RpcRemoveAttackFx();
    }

    /// <summary>
    /// Client-side part of a cancel. It resets pending attack triggers so a cancelled pattern's
    /// animation cannot start later, and removes homing, laser and stomp warnings and effects.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        attackReadyTrigger.SetValue(false);
        attackDoingTrigger.SetValue(false);
        rangeAttackTrigger.SetValue(false);
        laserAttackTrigger.SetValue(false);
        laserFireTrigger.SetValue(false);
        laserEndTrigger.SetValue(false);
        stompAttackTrigger.SetValue(false);
        stompStartTrigger.SetValue(false);
        attackDoingCycleTrigger.SetValue(false);
        attackDoingCycleEndTrigger.SetValue(false);
        attackSecondTrigger.SetValue(false);

        if (homingWarningInstances.Count > 0)
        {
            for (var i = 0; i < homingWarningInstances.Count; i++)
            {
                var aoe = homingWarningInstances[i];
                aoe.Despawn();
            }

            homingWarningInstances.Clear();
        }

        // Laser warnings were made with Instantiate, so they are destroyed rather than despawned.
        // The per-index lists stay in the dictionary but are emptied.
        foreach (var warningList in laserWarnings.Values)
        {
            foreach (var w in warningList)
            {
                if (w != null)
                    Destroy(w.gameObject);
            }

            warningList.Clear();
        }

        if (laserWarningInstance != null)
        {
            laserWarningInstance.Despawn();
            laserWarningInstance = null;
        }

        if (laserReadyFx != null)
        {
            laserReadyFx.Despawn();
            laserReadyFx = null;
        }

        if (stompReadyFx != null)
        {
            stompReadyFx.Despawn();
            stompReadyFx = null;
        }

        if (stompReadyBackFx != null)
        {
            stompReadyBackFx.Despawn();
            stompReadyBackFx = null;
        }
    }

    /// <summary>
    /// Server-only dash start. It is ignored while a move is in progress, resets the wind-up,
    /// restores the default speed and stores endAction. Only a normal arrival runs endAction.
    /// </summary>
    public void StartFastMove(Vector3 movePos, Action endAction = null)
    {
        if (IsMoving)
            return;

        if (!isServer)
            return;

        IsMoving = true;
        curMovePoint = movePos;
        movingDelayTimer.SetTimer(0f);
        curFastMoveSpeed = fastMoveSpeed;
        onEndFastMove = endAction;
    }

    [ClientRpc]
    public void RpcPlayMoveSoundEvent()
    {
        move_SoundEvent.Play();
    }

    /// <summary>
    /// Has effect only while a move is active, so call it right after StartFastMove. Setting
    /// ignoreDelay fills the wind-up timer so the dash starts on the next frame.
    /// </summary>
    public void ChangeFastMoveInfo(float speed, bool ignoreDelay)
    {
        if (!IsMoving)
            return;

        if (!isServer)
            return;

        if (ignoreDelay)
            movingDelayTimer.Ratio = 1f;

        curFastMoveSpeed = speed;
    }

    /// <summary>
    /// Normal arrival: clears IsMoving, then runs and forgets the callback.
    /// </summary>
    private void EndFastMove()
    {
        if (!IsMoving)
            return;

        if (!isServer)
            return;

        IsMoving = false;
        onEndFastMove?.Invoke();
        onEndFastMove = null;
    }

    /// <summary>
    /// Stops a move without running its callback. Cancels and the point pattern's 1 s timeout use
    /// it.
    /// </summary>
    private void ForceEndFastMove()
    {
        if (!IsMoving)
            return;

        if (!isServer)
            return;

        IsMoving = false;
        onEndFastMove = null;
    }

    public void StartDarkness(Transform target, bool phaseStartMode = false)
    {
        if (!isServer)
            return;

        currentTarget = target;
        // The darkness coroutine is kept in its own field.
        curDarknessCoroutine = StartCoroutine(Darkness(phaseStartMode));
    }

    [ClientRpc]
    public void RpcStartDarkness()
    {
        darknessAnimationTrigger.SetValue(true);
        // Locks the camera 2 units below the teleport point, fades the light to black, and sets
        // the ambient light's alpha to zero.
        GameCamera.Instance.targetTracker.LockPosition(darknessTeleportPoint + Vector3.down * 2f);
        GameCamera.Instance.sunAndMoon.dayCycle.SetCustomLightColor(Color.black, false, 0.25f);
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1f, 1f, 1f, 0f));
    }

    [ClientRpc]
    public void RpcOnEndDarkness()
    {
        // Reverses RpcStartDarkness: unlocks the camera, restores the day-cycle light and makes
        // the ambient light opaque again.
        GameCamera.Instance.targetTracker.UnlockPosition();
        GameCamera.Instance.sunAndMoon.dayCycle.ResetCustomLightColor();
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1f, 1f, 1f, 1f));
    }

    [ClientRpc]
    public void RpcSetColliderTrigger(bool value)
    {
        if (col)
        {
            // While the collider is a trigger, the boss body does not physically block anything
            // during the darkness pattern.
            col.isTrigger = value;
        }
    }

    [ClientRpc]
    public void RpcSetShadow(bool value)
    {
        TopdownActor.SetActiveShadow(value);
    }

    /// <summary>
    /// Darkness pattern. The boss moves to the teleport point (unless phaseStartMode is set),
    /// becomes invulnerable and darkens the scene. Random edge lines then track the target, a final
    /// mirrored volley and a centre bullet follow, and the boss restores everything.
    /// </summary>
    private IEnumerator Darkness(bool phaseStartMode = false)
    {
        CurrentAction = EAction.Darkness;

        if (!phaseStartMode)
        {
            StartFastMove(darknessTeleportPoint);
            while (IsMoving)
                yield return null;
        }

        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        StartInvulnerable();

        RpcStartDarkness();
        yield return new WaitForSeconds(0.5f);

        // Clears persistent tentacles and existing bullets before the darkness attacks begin.
        foreach (var i in tentacleList)
        {
            if (i != null)
                i.BreakForce();
        }

        tentacleList.Clear();

        DespawnAllBullet();

        isRuningDarknessAnimation = true;
        RpcSetColliderTrigger(true);
        isHovering = false;
        RpcSetShadow(false);

        // Phase-start mode waits 3 s instead of 1.5 s before the first line.
        if (!phaseStartMode)
        {
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            yield return new WaitForSeconds(3f);
        }

        var targetAvatar = currentTarget != null ? currentTarget.GetComponent<UnitAvatar>() : null;

        // Arena bounds around the teleport point: 3.625 above, 7.625 below and 10 to either side.
        var top = darknessTeleportPoint.y + 3.625f;
        var bottom = darknessTeleportPoint.y - 7.625f;
        var right = darknessTeleportPoint.x + 10f;
        var left = darknessTeleportPoint.x - 10f;

        var dirs = new List<int>();

        for (var j = 0; j < 1; j++)
        {
            var preDir = -1;

            // The loop has no increment in its header. i grows by each spawnDelay, so the section
            // lasts about darknessLineBulletTime seconds.
            for (var i = 0f; i < darknessLineBulletTime;)
            {
                var timePercentage = i / darknessLineBulletTime;
                dirs.Clear();
                // Offers every side except the one used last, so two consecutive lines never come
                // from the same edge.
                for (var t = 0; t < 4; t++)
                {
                    if (t != preDir)
                        dirs.Add(t);
                }

                var random = dirs.GetRandom();

                preDir = random;

                var point = CurrentLookingPosition;

                if (targetAvatar != null)
                {
                    // Leads the target along its previous velocity. The magnitude is scaled by
                    // 1/deltaTime, reduced by the fraction of time remaining, and capped at 2
                    // units. Example: a scaled magnitude of 4 at 50% progress gives 4 × 0.5 = 2.
                    var mag = targetAvatar.PrevVelocity.magnitude;
                    var timeDelta = Time.deltaTime;
                    if (timeDelta > Mathf.Epsilon)
                        mag *= 1f / timeDelta;

                    point = targetAvatar.transform.position +
                            targetAvatar.PrevVelocity.normalized *
                            Mathf.Clamp(mag * (1f - timePercentage), 0f, 2f);
                }

                // Adds up to 1 unit of random scatter, then clamps the aim point inside the arena
                // bounds.
                point += Random.insideUnitCircle * Random.Range(0f, 1f);
                point.x = Mathf.Clamp(point.x, left, right);
                point.y = Mathf.Clamp(point.y, bottom, top);

                // The bullet starts at the same aim point pushed to the chosen edge (0 bottom, 1
                // left, 2 top, 3 right) and travels toward the aim point.
                var destPoint = point;
                switch (random)
                {
                    case 0:
                    {
                        destPoint.y = bottom;
                        break;
                    }
                    case 1:
                    {
                        destPoint.x = left;
                        break;
                    }
                    case 2:
                    {
                        destPoint.y = top;
                        break;
                    }
                    case 3:
                    {
                        destPoint.x = right;
                        break;
                    }
                }

                Bullet.Pool.Spawn(darknessLineBulletPrefab, destPoint, false, EDamageFromType.DirectAttack, "BasicAttack",
                    RequestStandardDamage() * darknessLaserDamage,
                    25,
                    5f,
                    this,
                    GetHostileFactionLayers(), 0f, destPoint, point);

                // The gap shrinks from 1.25 s to 0.45 s and reaches its minimum at 85% of the
                // section. Example with 5 s: at i = 2.125, progress is 0.425, t is 0.5 and the gap
                // is 0.85 s.
                var spawnDelay = Mathf.Lerp(1.25f, 0.45f, Mathf.Clamp(timePercentage / 0.85f, 0f, 1f));

                i += spawnDelay;
                yield return new WaitForSeconds(spawnDelay);
            }

            yield return new WaitForSeconds(1.75f);

            // The final volley uses one random side. Left and right volleys are centred 2 units
            // below the teleport point.
            var lastDir = Random.Range(0, 4);
            var lineCenterPos = Vector3.zero;
            switch (lastDir)
            {
                case 0:
                {
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, bottom);
                    break;
                }
                case 1:
                {
                    lineCenterPos = new Vector3(left, darknessTeleportPoint.y - 2f);
                    break;
                }
                case 2:
                {
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, top);
                    break;
                }
                case 3:
                {
                    lineCenterPos = new Vector3(right, darknessTeleportPoint.y - 2f);
                    break;
                }
            }

            // Spawns four mirrored pairs, outermost first. Each line sits at i × lastLineDistance
            // + lastLineCenterArea from the centre. With both at 1.5, the offsets are ±6, ±4.5, ±3
            // and ±1.5, leaving a gap in the middle.
            for (var i = 4 - 1; i >= 0; i--)
            {
                for (var m = 1; m >= -1; m -= 2)
                {
                    var dir = Vector3.zero;
                    switch (lastDir)
                    {
                        case 0:
                        case 2:
                            dir = Vector3.right;
                            break;
                        case 1:
                        case 3:
                            dir = Vector3.up;
                            break;
                    }

                    var pos = lineCenterPos + (dir * i * lastLineDistance + dir * lastLineCenterArea) * m;
                    var line = Bullet.Pool.Spawn(darknessLineBulletPrefab, pos, false, EDamageFromType.DirectAttack, "BasicAttack",
                        RequestStandardDamage() * darknessLaserDamage,
                        25,
                        5f,
                        this,
                        GetHostileFactionLayers(), 0f, pos, pos + BratavexUtility.GetVector3FromAngle(-90f * lastDir) * 5f);
                    // Each pair is spawned lastLineDelay × (3 − i) after the first, and its
                    // activation delay grows by lastLineDelay × i. With 0.2, every pair therefore
                    // activates 1.1 s after the first spawn, all at once.
                    line.MoveModule.SetDestroyTime(lastLineDelay * i + 3f);

                    var laserLine = line.MoveModule as BulletMoveModule_Laser;
                    if (laserLine != null)
                        laserLine.SetDelayActiveTime(lastLineDelay * i + 0.5f);
                }

                yield return new WaitForSeconds(lastLineDelay);
            }

            yield return new WaitForSeconds(1f);

            // The centre bullet is placed 1 unit further out on the chosen side before it spawns.
            switch (lastDir)
            {
                case 0:
                    lineCenterPos += Vector3.down;
                    break;
                case 1:
                    lineCenterPos += Vector3.left;
                    break;
                case 2:
                    lineCenterPos += Vector3.up;
                    break;
                case 3:
                    lineCenterPos += Vector3.right;
                    break;
            }

            Bullet.Pool.Spawn(darknessCenterBulletPrefab, lineCenterPos, false, EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage() * darknessCenterBulletDamage,
                200,
                5f,
                this,
                GetHostileFactionLayers(), 0f, lineCenterPos, lineCenterPos + BratavexUtility.GetVector3FromAngle(-90f * lastDir) * 5f);
        }

        // The light returns 2 s after the volley. Invulnerability, collision, shadow and hovering
        // return 2 s after that.
        yield return new WaitForSeconds(2f);
        RpcOnEndDarkness();
        yield return new WaitForSeconds(2f);

        StopInvulnerable();
        RpcSetColliderTrigger(false);
        RpcSetShadow(true);
        isRuningDarknessAnimation = false;

        isHovering = true;
        CurrentAction = EAction.None;
    }

    /// <summary>
    /// Sets the rectangle that limits where remain tentacles may be chosen. lb is the lower-left
    /// corner and rt the upper-right corner.
    /// </summary>
    public void SetTentacleRemainArea(Vector2 lb, Vector2 rt)
    {
        remainArea_lb = lb;
        remainArea_rt = rt;
    }

    public void StartTentacle_Point(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentaclePointCoroutine());
    }

    /// <summary>
    /// Maps an index sent by the server to a trigger on each client: 0 ready, 1 cycle, 2 cycle end,
    /// 3 doing, 4 second, 5 range, 6 staff, 7 phase up, 8 battle start, 9 laser, 10 laser fire, 11
    /// laser end, 12 stomp, 13 stomp fall.
    /// </summary>
    [ClientRpc]
    public void RpcSetAnimationTrigger(int idx)
    {
        switch (idx)
        {
            case 0:
            {
                attackReadyTrigger.SetValue(true);
                break;
            }
            case 1:
            {
                attackDoingCycleTrigger.SetValue(true);
                break;
            }
            case 2:
            {
                attackDoingCycleEndTrigger.SetValue(true);
                break;
            }
            case 3:
            {
                attackDoingTrigger.SetValue(true);
                break;
            }
            case 4:
            {
                attackSecondTrigger.SetValue(true);
                break;
            }
            case 5:
            {
                rangeAttackTrigger.SetValue(true);
                break;
            }
            case 6:
            {
                summonStaffTrigger.SetValue(true);
                break;
            }
            case 7:
            {
                phaseUpTrigger.SetValue(true);
                break;
            }
            case 8:
            {
                battleStartTrigger.SetValue(true);
                break;
            }
            case 9:
            {
                laserAttackTrigger.SetValue(true);
                break;
            }
            case 10:
            {
                laserFireTrigger.SetValue(true);
                break;
            }
            case 11:
            {
                laserEndTrigger.SetValue(true);
                break;
            }
            case 12:
            {
                stompAttackTrigger.SetValue(true);
                break;
            }
            case 13:
            {
                stompStartTrigger.SetValue(true);
                break;
            }
        }
    }

    [ClientRpc]
    public void RpcSetDir(float dir)
    {
        TopdownRigidbody.Direction = dir;
    }

    /// <summary>
    /// Point pattern: 2, 3 or 3 repetitions by phase. Each repetition winds up, dashes toward the
    /// look position, then bursts tentacles in four arms around the landing spot.
    /// </summary>
    public IEnumerator TentaclePointCoroutine()
    {
        CurrentAction = EAction.Tentacle_Point;

        var attackCount = currentPhase switch
        {
            0 => 2,
            1 => 3,
            2 => 3,
            _ => 1
        };
        var count = 0;

        while (count < attackCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(tentaclePointMoveDelay);

            var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(lookingDelta.x));

            // Starts the ready animation and waits until AttackReadyEndAnimation invokes
            // onPatternReady.
            RpcSetAnimationTrigger(0);

            var isReady = false;
            onPatternReady = () => { isReady = true; };

            while (!isReady)
            {
                yield return null;
            }

            RpcSetAnimationTrigger(1);

            // The first repetition uses the opening effect and a 0.5 s pause. Later ones use the
            // cycle effect and 0.25 s. CreateAttackFx reads selectedAttackFxPrefab when it is
            // called.
            if (count == 0)
            {
                selectedAttackFxPrefab = attackPointFxPrefab;
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                selectedAttackFxPrefab = attackPointCycleFxPrefab;
                yield return new WaitForSeconds(0.25f);
            }

            var movePos = CurrentLookingPosition;

            // Clamps the dash inside the box around centerPoint.
            movePos.x = Mathf.Clamp(movePos.x, centerPoint.x - 11f, centerPoint.x + 11f);
            movePos.y = Mathf.Clamp(movePos.y, centerPoint.y - 5.5f, centerPoint.y + 5.5f);

            StartFastMove(movePos);
            // Raises the speed to 150 and skips the wind-up, so the dash starts on the next frame.
            ChangeFastMoveInfo(150f, true);

            var moveTime = 0f;
            // A dash that has not arrived after 1 s is cut off without its callback, so a blocked
            // dash cannot stall the pattern.
            while (IsMoving)
            {
                moveTime += Time.deltaTime;
                if (moveTime > 1f)
                {
                    ForceEndFastMove();
                    break;
                }

                yield return null;
            }

            yield return new WaitForSeconds(tentaclePointAttackDelay);

            RpcSetAnimationTrigger(2);

            var isStartAttack = false;
            // When the attack event arrives, this swaps the cycle effect for the doing effect, if
            // one is assigned, and releases the wait.
            onPatternAttack = () =>
            {
                isStartAttack = true;
                if (attackPointDoingFxPrefab != null)
                {
                    RpcRemoveAttackFx();
                    RpcCreateAttackPointDoingFx();
                }
            };

            while (!isStartAttack)
            {
                yield return null;
            }

            // Only the second burst (count 1) asks for one remain tentacle.
            CreateTentacle_Point(count == 1 ? 1 : 0);
            RpcPlayPointSoundEvent();

            count++;
        }

        yield return new WaitForSeconds(1f);
        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateAttackPointDoingFx()
    {
        SpriteFx.Pool.Spawn(attackPointDoingFxPrefab, transform.position + Vector3.down * 0.0001f).Direction =
            TopdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcPlayPointSoundEvent()
    {
        point_SoundEvent.Play();
    }

    /// <summary>
    /// Queues a four-armed burst from the boss position. The arms point at 90-degree steps from the
    /// direction to the target. Each arm has 5, 8 or 15 points by phase, spaced
    /// tentaclePointDistance apart, and stops at the first tile.
    /// </summary>
    public void CreateTentacle_Point(int remainCount)
    {
        var dir = Random.Range(0, 2);

        var count = 0;

        switch (currentPhase)
        {
            case 0:
            {
                count = 5;
                break;
            }
            case 1:
            {
                count = 8;
                break;
            }
            case 2:
            {
                count = 15;
                break;
            }
        }

        var lastPointList = new List<Vector3>();
        // This local list shadows the persistent tentacleList field, so it collects only the new
        // burst points.
        var tentacleList = new List<TentaclePointData>();
        var savedPointsDic = new Dictionary<int, Vector3>();
        var savedBlockedDic = new Dictionary<int, bool>();

        lastPointList.Add(transform.position);

        // Without a target, the base angle falls back to 0 or 45 degrees at random.
        var angle = (45f) * dir;
        if (currentTarget != null)
        {
            angle = BratavexUtility.GetAngle(currentTarget.position - transform.position);
        }

        foreach (var pos in lastPointList)
        {
            for (var n = 0; n < 4; n++)
            {
                if (!savedBlockedDic.ContainsKey(n))
                    savedBlockedDic.Add(n, false);
                if (!savedPointsDic.ContainsKey(n))
                    savedPointsDic.Add(n, pos);

                var minAngle = 0f;
                var offsetAngle = n * 90;

                for (var i = 0; i < count; i++)
                {
                    if (savedBlockedDic[n])
                        break;

                    var newDir = BratavexUtility.GetVector3FromAngle(
                        angle + offsetAngle + Random.Range(-minAngle, minAngle));
                    // Each point continues from the arm's last valid point. The first is pulled
                    // back half a step, so with 1.5 it sits 0.75 from the boss.
                    var newPoint = savedPointsDic[n] + newDir * tentaclePointDistance;

                    if (i == 0)
                        newPoint -= newDir * tentaclePointDistance * 0.5f;

                    var isValid = true;
                    var cnt =
                        Physics2D.CircleCastNonAlloc(newPoint, 0.1f, Vector2.zero, hits, Mathf.Infinity,
                            CombatManager.TileLayerMask);

                    for (var h = 0; h < cnt; h++)
                    {
                        if (CombatManager.Instance.IsTile(hits[h].transform.gameObject))
                        {
                            isValid = false;
                            savedBlockedDic[n] = true;
                            break;
                        }
                    }

                    // The random spread widens with each step: by 1/15, 1/10 or 1/5 of
                    // tentaclePointRandomAngle depending on phase, up to the cap. With 5 degrees
                    // in phase 2 it reaches the cap on the fifth step.
                    minAngle += currentPhase switch
                    {
                        0 => tentaclePointRandomAngle / 15f,
                        1 => tentaclePointRandomAngle / 10f,
                        2 => tentaclePointRandomAngle / 5f,
                        _ => 0f
                    };

                    if (minAngle >= tentaclePointRandomAngle)
                        minAngle = tentaclePointRandomAngle;

                    if (isValid)
                    {
                        // Delay i × 0.05 makes each arm grow outward. A 15-point arm takes 0.7 s
                        // to finish.
                        var data = new TentaclePointData(newPoint, i * 0.05f);
                        tentacleList.Add(data);

                        savedPointsDic[n] = newPoint;
                    }
                }
            }
        }

        if (remainCount > 0)
        {
            // The copy lets PickRemainTentacle remove candidates freely. The entries themselves
            // are shared, so SetRemain marks the queued points.
            var tempList = new List<TentaclePointData>(tentacleList.ToArray());
            PickRemainTentacle(tempList, remainCount);
        }

        tentaclePointDataList.AddRange(tentacleList);
    }

    /// <summary>
    /// Removes candidates outside the remain rectangle or within noRemainTentacleRadius of the
    /// boss. It then marks up to remainCount random survivors as remain, each at most once. If no
    /// candidate survives, none is marked.
    /// </summary>
    private void PickRemainTentacle(List<TentaclePointData> tentacleList, int remainCount)
    {
        for (var i = 0; i < tentacleList.Count;)
        {
            var data = tentacleList[i];

            if (remainArea_lb.x > data.point.x ||
                remainArea_lb.y > data.point.y ||
                remainArea_rt.x < data.point.x ||
                remainArea_rt.y < data.point.y
               )
            {
                tentacleList.RemoveAt(i);
            }
            else if ((data.point - transform.position).magnitude < noRemainTentacleRadius)
            {
                tentacleList.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        for (var i = 0; i < remainCount && tentacleList.Count > 0; i++)
        {
            var dat = tentacleList.GetRandom();
            dat.SetRemain();
            tentacleList.Remove(dat);
        }
    }

    public void StartTentacle_Line(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleLineCoroutine());
    }

    /// <summary>
    /// Line pattern: 2, 2 or 3 lines by phase. Even counts use the full ready-then-doing animation,
    /// and odd counts use the second attack without a ready phase. Each line walks toward the look
    /// position and queues rows of tentacles along the path.
    /// </summary>
    public IEnumerator TentacleLineCoroutine()
    {
        CurrentAction = EAction.Tentacle_Line;

        var lineCount = currentPhase switch
        {
            0 => 2,
            1 => 2,
            2 => 3,
            _ => 1
        };
        var count = 0;

        while (count < lineCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(tentacleLineDelay);

            var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(lookingDelta.x));

            if (count % 2 == 0)
            {
                RpcSetAnimationTrigger(0);

                var isReady = false;
                onPatternReady = () => { isReady = true; };

                while (!isReady)
                {
                    yield return null;
                }

                RpcSetAnimationTrigger(3);
                selectedAttackFxPrefab = attackFxPrefab;
            }
            else
            {
                RpcSetAnimationTrigger(4);
                selectedAttackFxPrefab = secondAttackFxPrefab;
            }

            var isStartAttack = false;
            onPatternAttack = () => { isStartAttack = true; };

            while (!isStartAttack)
            {
                yield return null;
            }

            var startPos = transform.position;
            var destAngle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)startPos).normalized);

            var lastPosList = new List<Vector3>();
            var minAngle = 0f;
            // Walks up to 20 steps of tentacleLineMoveLength. The walk stops at the first step
            // whose point overlaps a tile, and that point is not kept.
            for (var i = 0; i < 20; i++)
            {
                var isValid = true;
                startPos += BratavexUtility.GetVector3FromAngle(destAngle +
                                                             Random.Range(-minAngle, minAngle)) *
                            tentacleLineMoveLength;

                var cnt =
                    Physics2D.CircleCastNonAlloc(startPos, 0.1f, Vector2.zero, hits, Mathf.Infinity,
                        CombatManager.TileLayerMask);

                for (var h = 0; h < cnt; h++)
                {
                    if (CombatManager.Instance.IsTile(hits[h].transform.gameObject))
                    {
                        isValid = false;
                        break;
                    }
                }

                // The spread grows more slowly here than in the point pattern, by 1/20, 1/15 or
                // 1/10 of the cap per step.
                minAngle += currentPhase switch
                {
                    0 => tentaclePointRandomAngle / 20f,
                    1 => tentaclePointRandomAngle / 15f,
                    2 => tentaclePointRandomAngle / 10f,
                    _ => 0f
                };

                if (minAngle >= tentaclePointRandomAngle)
                    minAngle = tentaclePointRandomAngle;

                if (!isValid)
                {
                    break;
                }

                lastPosList.Add(startPos);
            }

            var lineTentacleList = new List<TentaclePointData>();
            var offsetDistance = tentacleLineDistance;
            // Phase 2 widens the side rows by 35%, for example from 0.75 to 1.0125.
            if (currentPhase == 2)
                offsetDistance *= 1.35f;

            var lastPoint = transform.position;
            foreach (var t in lastPosList)
            {
                var angle = BratavexUtility.GetAngle(t - lastPoint);
                // The offsets -90, 0 and 90 give left, centre and right rows. Phase 0 forces the
                // centre row only and breaks after it, phase 1 skips the centre, and phase 2 keeps
                // all three. The centre point uses half the offset.
                for (var i = -90; i <= 90; i += 90)
                {
                    if (currentPhase == 0)
                        i = 0;
                    if (currentPhase == 1 && i == 0)
                        continue;

                    var newPos = t + BratavexUtility.GetVector3FromAngle(angle + i) * (i != 0 ? offsetDistance : offsetDistance * 0.5f);

                    var isValid = true;
                    var cnt =
                        Physics2D.CircleCastNonAlloc(newPos, 0.25f, Vector2.zero, hits, Mathf.Infinity,
                            CombatManager.TileLayerMask);

                    for (var h = 0; h < cnt; h++)
                    {
                        if (CombatManager.Instance.IsTile(hits[h].transform.gameObject))
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                    {
                        // Each point's delay is its step index times tentacleLineMoveDelay, so the
                        // line advances outward. With 0.2 the twentieth step appears after 3.8 s.
                        var data = new TentaclePointData(newPos, tentacleLineMoveDelay * lastPosList.IndexOf(t));
                        lineTentacleList.Add(data);
                    }

                    if (currentPhase == 0)
                        break;
                }

                lastPoint = t;
            }

            if (lineTentacleList.Count > 0)
            {
                // Only the second line (count 1) gets a remain tentacle.
                if (count == 1)
                {
                    var tempList = new List<TentaclePointData>(lineTentacleList.ToArray());
                    PickRemainTentacle(tempList, 1);
                }

                tentaclePointDataList.AddRange(lineTentacleList);
            }

            RpcPlayLineSoundEventOnPatternChap1();

            count++;
        }

        yield return new WaitForSeconds(0.5f);
        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayLineSoundEventOnPatternChap1()
    {
        Line_SoundEvent.Play();
    }

    /// <summary>
    /// Registers one set of line transforms. Even indices go to wave list A and odd indices to list
    /// B. One entry is appended to every list, so call order sets the dir index each set answers
    /// to.
    /// </summary>
    public void SetTentacleLine(Transform[] lines)
    {
        var tentacleWaveLines = new List<Transform>();
        tentacleWaveLines.AddRange(lines);

        var waveLines_A = new List<Transform>();
        var waveLines_B = new List<Transform>();

        for (var i = 0; i < lines.Length; i++)
        {
            if (i % 2 == 0)
                waveLines_A.Add(lines[i]);
            else
                waveLines_B.Add(lines[i]);
        }

        tentacleWaveLines_A.Add(waveLines_A);
        tentacleWaveLines_B.Add(waveLines_B);

        tentacleFillLines.Add(tentacleWaveLines);
    }

    public void StartTentacle_Fill(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleFillCoroutine());
    }

    /// <summary>
    /// Fill pattern: after ready and doing, fills every other line of one orientation with evenly
    /// spaced tentacles. The parity alternates on each wave, so consecutive waves cover the lines
    /// in between. There are 2, 3 or 4 waves by phase.
    /// </summary>
    private IEnumerator TentacleFillCoroutine()
    {
        CurrentAction = EAction.Tentacle_Fill;

        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        RpcSetAnimationTrigger(0);

        var isReady = false;
        onPatternReady = () => { isReady = true; };

        while (!isReady)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);
        RpcSetAnimationTrigger(3);
        selectedAttackFxPrefab = attackFxPrefab;

        var isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        var dir = Random.Range(0, 2);
        var startLineIndex = Random.Range(0, 2);

        // In phase 2 the first wave starts on the parity of the line nearest the captured target
        // position. Distance is measured along x for vertical lines and along y for horizontal
        // ones.
        if (currentPhase == 2)
        {
            var targetIndex = -1;
            for (var i = 0; i < tentacleFillLines[dir].Count; i++)
            {
                if (targetIndex == -1)
                    targetIndex = i;
                else
                {
                    var delta = tentacleFillLines[dir][targetIndex].position - savedTargetPosition;
                    var delta2 = tentacleFillLines[dir][i].position - savedTargetPosition;

                    if (dir == 0)
                    {
                        if (Mathf.Abs(delta.x) > Mathf.Abs(delta2.x))
                        {
                            targetIndex = i;
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(delta.y) > Mathf.Abs(delta2.y))
                        {
                            targetIndex = i;
                        }
                    }
                }
            }

            startLineIndex = targetIndex % 2;
        }

        // Chooses which wave, from 0 to currentPhase, leaves a remain tentacle. In phase 0 it is
        // always the first.
        var remainChance = Random.Range(0, currentPhase + 1);

        var lineCount = currentPhase switch
        {
            0 => 2,
            1 => 3,
            2 => 4,
            _ => 1
        };
        var count = 0;

        while (count < lineCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(tentacleFillDelay);

            // Stops early if the pattern was cancelled or replaced during the pause.
            if (CurrentAction != EAction.Tentacle_Fill)
                yield break;

            var newTentacleList = new List<TentaclePointData>();
            for (var i = startLineIndex; i < tentacleFillLines[dir].Count; i += 2)
            {
                var startP = (dir == 0
                    ? tentacleFillLines[dir][i].position + Vector3.up * tentacleAreaTop
                    : tentacleFillLines[dir][i].position + Vector3.right * tentacleAreaRight);

                var endP = (dir == 0
                    ? tentacleFillLines[dir][i].position + Vector3.down * tentacleAreaBottom
                    : tentacleFillLines[dir][i].position + Vector3.left * tentacleAreaLeft);

                var count2 = dir == 0 ? tentacleCountFillLine : tentacleCountFillLine_H;
                // Points sit at the centres of equal segments. With 7 points they fall at 1/14,
                // 3/14, … 13/14 of the way from start to end.
                var interval = 1f / count2;

                for (var j = 0; j < (dir == 0 ? tentacleCountFillLine : tentacleCountFillLine_H); j++)
                {
                    var data = new TentaclePointData(
                        Vector3.Lerp(startP, endP, interval * 0.5f + interval * j) +
                        (dir == 0 ? Vector3.right : Vector3.up) * Random.Range(-tentacleOffset, tentacleOffset), 0f);
                    newTentacleList.Add(data);
                }
            }

            if (count == remainChance)
            {
                var tempList = new List<TentaclePointData>(newTentacleList.ToArray());
                PickRemainTentacle(tempList, 1);
            }

            tentaclePointDataList.AddRange(newTentacleList);

            RpcPlayFillSoundEvent();

            startLineIndex++;
            startLineIndex %= 2;

            count++;
        }

        yield return new WaitForSeconds(0.5f);
        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayFillSoundEvent()
    {
        fill_SoundEvent.Play();
    }

    public void StartTentacle_Wave(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(CreateTentacleWave());
    }

    /// <summary>
    /// Wave pattern: sweeps across one parity half of the lines, one line every tentacleWaveDelay
    /// seconds, starting from either end. There are 2, 3 or 4 sweeps, 0.75 s apart.
    /// </summary>
    private IEnumerator CreateTentacleWave()
    {
        CurrentAction = EAction.Tentacle_Wave;

        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        RpcSetAnimationTrigger(0);

        var isReady = false;
        onPatternReady = () => { isReady = true; };

        while (!isReady)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);
        RpcSetAnimationTrigger(3);
        selectedAttackFxPrefab = attackFxPrefab;

        var isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        var dir = Random.Range(0, 2);
        var startLineIndex = Random.Range(0, 2);
        var startWaveDir = Random.Range(0, 2) == 0 ? 1 : -1;

        var remainChance = Random.Range(0, currentPhase + 1);

        var lineCount = currentPhase switch
        {
            0 => 2,
            1 => 3,
            2 => 4,
            _ => 1
        };
        var count = 0;

        while (count < lineCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(0.75f);

            if (CurrentAction != EAction.Tentacle_Wave)
                yield break;

            List<Transform> pickedLine;

            if (startLineIndex == 0)
            {
                pickedLine = tentacleWaveLines_A[dir];
            }
            else
            {
                pickedLine = tentacleWaveLines_B[dir];
            }

            // A random line within this sweep is the only one that may leave a remain tentacle,
            // and only on the sweep chosen by remainChance.
            var remainCheckLineIndex = Random.Range(0, pickedLine.Count);
            var i = -1;

            if (startWaveDir > 0)
                i = 0;
            else
                i = pickedLine.Count - 1;

            // Steps forward or backward through pickedLine depending on the sign of startWaveDir.
            for (;
                 startWaveDir > 0
                     ? i < pickedLine.Count
                     : i >= 0;
                 i += startWaveDir)
            {
                var startP = (dir == 0
                    ? pickedLine[i].position + Vector3.up * tentacleAreaTop
                    : pickedLine[i].position + Vector3.right * tentacleAreaRight);

                var endP = (dir == 0
                    ? pickedLine[i].position + Vector3.down * tentacleAreaBottom
                    : pickedLine[i].position + Vector3.left * tentacleAreaLeft);

                var newTentacleList = new List<TentaclePointData>();

                var count2 = dir == 0 ? tentacleCountWaveLine : tentacleCountWaveLine_H;
                var interval = 1f / count2;

                for (var j = 0; j < (dir == 0 ? tentacleCountWaveLine : tentacleCountWaveLine_H); j++)
                {
                    var data = new TentaclePointData(
                        Vector3.Lerp(startP, endP, interval * 0.5f + interval * j) +
                        (dir == 0 ? Vector3.right : Vector3.up) * Random.Range(-tentacleOffset, tentacleOffset), 0f);
                    newTentacleList.Add(data);
                }

                if (count == remainChance && i == remainCheckLineIndex)
                {
                    var tempList = new List<TentaclePointData>(newTentacleList.ToArray());
                    PickRemainTentacle(tempList, 1);
                }

                tentaclePointDataList.AddRange(newTentacleList);

                RpcPlayWaveSoundEvent();

                yield return new WaitForSeconds(tentacleWaveDelay);
            }

            // Outside phase 2 each sweep switches parity and reverses direction. Phase 2 picks
            // both at random again.
            if (currentPhase != 2)
            {
                startLineIndex++;
                startLineIndex %= 2;
                startWaveDir *= -1;
            }
            else
            {
                startLineIndex = Random.Range(0, 2);
                startWaveDir = Random.Range(0, 2) == 0 ? 1 : -1;
            }

            count++;
        }

        yield return new WaitForSeconds(1f);
        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayWaveSoundEvent()
    {
        wave_SoundEvent.Play();
    }


    public void StartHomingBullet(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(HomingBulletCoroutine());
    }

    /// <summary>
    /// Shows ellipse warnings where the homing ring will appear. It returns early when warnings are
    /// hidden for this unit. Its bullet count by phase must match HomingBulletCoroutine so the
    /// warnings line up with the bullets.
    /// </summary>
    [ClientRpc]
    private void RpcCreateHomingAttackWarning()
    {
        if (CombatManager.Instance && !CombatManager.Instance.CheckAttackWarningVisible(this))
            return;

        if (homingWarningInstances.Count > 0)
        {
            for (var i = 0; i < homingWarningInstances.Count; i++)
            {
                var aoe = homingWarningInstances[i];
                aoe.Despawn();
            }

            homingWarningInstances.Clear();
        }

        var bulletCount = currentPhase switch
        {
            0 => 3,
            1 => 5,
            2 => 5,
            _ => 3
        };

        for (var i = 0; i < bulletCount; i++)
        {
            // Ring positions are 360/count degrees apart, 3 units out horizontally and flattened
            // to 2.25 units vertically.
            var dir = BratavexUtility.GetVector3FromAngle((360f / bulletCount) * i);
            dir.y *= 0.75f;

            var targetPoint = transform.position + dir * 3f;

            homingWarningInstances.Add(AOEWarningFactory.CreateAoe_Ellipse(
                transform.position,
                targetPoint + Vector3.down * 0.01f,
                AOEWarningFactory.HostileWarningColor,
                0.5f,
                homingBulletWarningTime));
        }
    }

    /// <summary>
    /// Homing pattern: warns, waits for the attack event, then spawns 3 or 5 homing bullets around
    /// the boss. It holds CurrentAction for 2 s afterwards.
    /// </summary>
    private IEnumerator HomingBulletCoroutine()
    {
        CurrentAction = EAction.HomingBullet;

        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        RpcSetAnimationTrigger(5);
        selectedAttackFxPrefab = attackFxPrefab;

        var isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        RpcCreateHomingAttackWarning();
        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        var bulletCount = currentPhase switch
        {
            0 => 3,
            1 => 5,
            2 => 5,
            _ => 3
        };


        for (var i = 0; i < bulletCount; i++)
        {
            var dir = BratavexUtility.GetVector3FromAngle((360f / bulletCount) * i);
            dir.y *= 0.75f;

            var targetPoint = transform.position + dir * 3f;

            var angle = BratavexUtility.GetAngleFromVector((targetPoint - transform.position).normalized);

            RpcOnCreateBulletFx(targetPoint);
            Bullet.Pool.Spawn(homingBulletPrefab, targetPoint + Vector3.down * 0.01f, false,
                    EDamageFromType.DirectAttack, "BasicAttack",
                    RequestStandardDamage() * homingBulletDamage,
                    25,
                    5f,
                    this,
                    GetHostileFactionLayers(), 0.6f, transform.position, transform.position + dir * 3f)
                .TurnOnHoming(true, null, Random.Range(1f, 2f));

            // A 0.05 s gap between bullets makes the ring appear in sequence.
            yield return new WaitForSeconds(0.05f);
        }

        var waitTimer = 0f;
        while (waitTimer < 2f)
        {
            waitTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcOnCreateBulletFx(Vector3 createPos)
    {
        var fx = SpriteFx.Pool.Spawn(bulletCreateFxPrefab, createPos);
        fx.SetBodyYPos(0.3f);
    }

    public void StartLaser(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(LaserCoroutine());
    }

    /// <summary>
    /// Server-side entry point that tells clients to add a warning for the laser anchor at this
    /// index.
    /// </summary>
    public void CreateLaserWarning(int idx)
    {
        if (isServer)
            RpcCreateLaserWarning(idx);
    }

    [ClientRpc]
    public void RpcCreateLaserWarning(int idx)
    {
        // Creates the warning at the camera observer position, tied to the observer transform, and
        // groups it under the index so FireLaserWarning can fire the whole group.
        var aw = Instantiate(laserWarningPrefab, GameCamera.Instance.Observer.transform.position, Quaternion.identity);
        aw.Initialize(GameCamera.Instance.Observer.transform, idx);

        if (laserWarnings.ContainsKey(idx))
        {
            laserWarnings[idx].Add(aw);
        }
        else
        {
            laserWarnings.Add(idx, new List<AskardLaserWarning>() { aw });
        }
    }

    public void FireLaserWarning(int idx)
    {
        if (isServer)
            RpcFireLaserWarning(idx);
    }

    [ClientRpc]
    public void RpcFireLaserWarning(int idx)
    {
        if (!laserWarnings.ContainsKey(idx))
            return;

        // Fires every live warning for the index, then empties the group so the next laser at this
        // anchor starts fresh.
        foreach (var i in laserWarnings[idx])
        {
            if (i != null)
                i.Fire();
        }

        laserWarnings[idx].Clear();
    }

    /// <summary>
    /// Laser pattern: flies through tiles to a random anchor, winds up, locks its aim, then sweeps
    /// a laser through an accelerating arc. It then returns to its spawn point and lands.
    /// </summary>
    private IEnumerator LaserCoroutine()
    {
        CurrentAction = EAction.LaserBullet;
        // The anchor is picked at random. Its index in the original laserPoints list becomes the
        // warning key.
        var laserPointList = laserPoints.ToList();
        laserPointList.Shuffle();

        var point = laserPointList.GetRandom();
        laserPointList.Remove(point);
        var laserPointIndex = laserPoints.IndexOf(point);

        StartFastMove(point.position);

        if (!isFlying)
        {
            TopdownRigidbody.SetFlyState(true);
        }

        isFlying = true;
        TopdownRigidbody.canMoveThroughTileLayer = true;

        // Invulnerability starts after the wind-up, once the boss actually begins moving.
        yield return new WaitForSeconds(movingDelayTimer.time);
        StartInvulnerable();

        while (IsMoving)
        {
            yield return null;
        }

        CreateLaserWarning(laserPointIndex);

        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        RpcSetAnimationTrigger(9);
        var timer = 0f;

        // With the defaults, the aim locks 2.75 s after arrival and the laser fires 0.25 s later.
        while (timer <= laserFireWaitTime)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(laserWarningTime - 0.25f);

        laserTargetLocked = true;
        laserTargetPoint = CurrentLookingPosition;

        yield return new WaitForSeconds(0.25f);

        var delta = laserTargetPoint - laserReadyFxPoint.position;

        RpcSetAnimationTrigger(10);

        var turnAngleSpeed = 0f;

        var moveDir = BratavexUtility.GetRandomSign();

        // The sweep runs from laserStartAngle on one random side of the aim to the same angle on
        // the other side.
        var curAngle = BratavexUtility.GetAngle(delta) + laserStartAngle * -moveDir;
        var laser = Bullet.Pool.Spawn(laserBulletPrefab, laserReadyFxPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack",
            RequestStandardDamage() * laserBulletDamage,
            5,
            5f,
            this,
            GetHostileFactionLayers(), 0f, laserReadyFxPoint.position,
            laserReadyFxPoint.position + BratavexUtility.GetVector3FromAngle(curAngle));
        curLaser = laser.GetComponent<BulletMoveModule_Laser>();
        FireLaserWarning(laserPointIndex);

        while (curLaser.Bullet.IsSpawned)
        {
            var destAngle = BratavexUtility.GetAngle(delta) + laserStartAngle * moveDir;

            // Speed rises by laserMoveSpeedAngle each second, so the angle covered is about half
            // of 200 × t². A 240-degree sweep therefore takes roughly 1.55 s.
            curAngle = Mathf.MoveTowardsAngle(curAngle, destAngle, turnAngleSpeed * Time.deltaTime);
            curLaser.SetLaserAngle(curAngle);

            turnAngleSpeed += laserMoveSpeedAngle * Time.deltaTime;

            // MoveTowardsAngle lands exactly on the destination, so this check ends the sweep. The
            // loop also ends if the bullet despawns by itself.
            if (Mathf.Abs(curAngle - destAngle) <= Mathf.Epsilon)
            {
                curLaser.Bullet.DestroySelf(false);
                RpcDespawnLaserReadyFx();
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        RpcSetAnimationTrigger(11);
        yield return new WaitForSeconds(1f);

        // Returns to the spawn point. Invulnerability ends once the wind-up elapses, and flying
        // ends after arrival.
        StartFastMove(defaultPosition);
        yield return new WaitForSeconds(movingDelayTimer.time);

        StopInvulnerable();
        while (IsMoving)
        {
            yield return null;
        }

        if (isFlying)
        {
            TopdownRigidbody.SetFlyState(false);
        }

        isFlying = false;
        TopdownRigidbody.canMoveThroughTileLayer = false;
        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateLaserWarning(Vector3 targetPos)
    {
        if (CombatManager.Instance && !CombatManager.Instance.CheckAttackWarningVisible(this))
            return;

        var start = laserReadyFxPoint.position;
        var delta = targetPos - start;

        var size = new Vector2(2f, 10f);

        laserWarningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(start, size,
            BratavexUtility.GetAngleFromVector(delta.normalized), laserWarningTime - 0.25f, 1f,
            AOEWarningFactory.HostileWarningColor);
        laserWarningInstance.TurnOffScale();
    }

    /// <summary>
    /// Server-side entry point for the ready effect at laserReadyFxPoint. The sweep's end despawns
    /// it through RpcDespawnLaserReadyFx.
    /// </summary>
    public void CreateLaserReadyFx()
    {
        if (isServer)
            RpcCreateLaserFx();
    }

    [ClientRpc]
    public void RpcCreateLaserFx()
    {
        laserReadyFx = SpriteFx.Pool.Spawn(laserReadyFxPrefab, laserReadyFxPoint.position);
        laserReadyFx.Direction = TopdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcDespawnLaserReadyFx()
    {
        if (laserReadyFx != null)
        {
            laserReadyFx.Despawn();
            laserReadyFx = null;
        }
    }

    public void StartStomp(Transform target, Vector3 centerPos)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(StompCoroutine(centerPos));
    }

    /// <summary>
    /// Stomp pattern: lifts to stompPosition over a clamped look position with gravity off, waits,
    /// drops at gravity velocity −40, then on landing spawns a melee hit and a ring of bullets.
    /// </summary>
    private IEnumerator StompCoroutine(Vector3 centerPos)
    {
        CurrentAction = EAction.stompAttack;

        stompPhase = 0;
        RpcSetAnimationTrigger(12);
        var lookingDelta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(lookingDelta.x));

        stompPhase = 1;
        RpcOnCreateHoveringFx(transform.position, TopdownActor.CenterYPos);

        isHovering = false;
        // Keeps the landing spot within 10.5 units horizontally and 6 units vertically of
        // centerPos.
        var pos = (Vector3)CurrentLookingPosition;
        pos.x = Mathf.Clamp(pos.x, centerPos.x - 10.5f, centerPos.x + 10.5f);
        pos.y = Mathf.Clamp(pos.y, centerPos.y - 6f, centerPos.y + 6f);

        pos.z = stompPosition;
        ReqSetPosition(pos, true);

        TopdownRigidbody.SetGravityVelocityAndScale(0f, 0f);

        yield return null;
        RpcCreateStompReadyFx();
        RpcCreateImpactAttackFx();

        yield return new WaitForSeconds(stompWaitTime);
        RpcDespawnStompReadyFx();

        // Restores gravity scale 1 with a strong downward velocity. The while loop waits for the
        // rigidbody to report it is grounded.
        TopdownRigidbody.SetGravityVelocityAndScale(-40f, 1f);
        RpcSetAnimationTrigger(13);

        while (!TopdownRigidbody.IsGrounded)
        {
            yield return null;
        }

        RpcCreateStompFx();
        isHovering = true;
        stompPhase = 2;

        // Snaps the height to the ground before spawning the landing hit.
        TopdownRigidbody.YPosition = 0f;
        MeleeCollision.Pool.Spawn(stompCollisionPrefab.gameObject, transform.position,
            false,
            EDamageFromType.None,
            null,
            RequestStandardDamage() * stompDamage,
            25,
            5f,
            this,
            GetHostileFactionLayers(EDamageFromType.None), 0f, transform.position,
            transform.position);

        RpcStompShakeCamera();

        // Rotates the ring by half a step plus a random angle. With 8 bullets they sit 45 degrees
        // apart, starting somewhere past 22.5 degrees.
        var startAngle = (360f / stompBulletCount * 0.5f) + Random.Range(0f, 360f);
        var angle = 0f;

        while (angle < 360f)
        {
            var dir = BratavexUtility.GetVector3FromAngle(startAngle + angle);
            dir.y *= 0.75f;

            // Each bullet starts 1 unit out on the flattened ring, with y scaled by 0.75.
            Bullet.Pool.Spawn(stompBulletPrefab, transform.position + dir * 1f, false, EDamageFromType.None, null, RequestStandardDamage() * stompDamage,
                25,
                5f,
                this,
                GetHostileFactionLayers(EDamageFromType.None),
                0.3f, transform.position, transform.position + dir);

            angle += 360f / stompBulletCount;
        }
        
        yield return new WaitForSeconds(1f);

        CurrentAction = EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateStompFx()
    {
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
        SpriteFx.Pool.Spawn(stompFxPrefab, stompFxPoint.position);
    }

    [ClientRpc]
    public void RpcCreateStompReadyFx()
    {
        var pos = new Vector3(stompReadyFxPoint.position.x, transform.position.y + 0.0001f);
        stompReadyFx = SpriteFx.Pool.Spawn(stompReadyFxPrefab, pos);
        stompReadyFx.SetBodyYPos(TopdownActor.YPos + stompReadyFxPoint.localPosition.y);

        stompReadyBackFx = SpriteFx.Pool.Spawn(stompReadyBackFxPrefab, pos);
        stompReadyBackFx.SetBodyYPos(TopdownActor.YPos + stompReadyFxPoint.localPosition.y);
    }

    [ClientRpc]
    public void RpcDespawnStompReadyFx()
    {
        if (stompReadyFx != null)
        {
            stompReadyFx.Despawn();
            stompReadyFx = null;
        }

        if (stompReadyBackFx != null)
        {
            stompReadyBackFx.Despawn();
            stompReadyBackFx = null;
        }
    }

    [ClientRpc]
    public void RpcStompShakeCamera()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,
            EShakeCameraType.Impact,
            Vector2.up * 0.25f, 0.2304f, 1f);
    }

    /// <summary>
    /// Starts the staff-summon animation on clients. The staff idle state then waits for
    /// StartPhaseUp.
    /// </summary>
    public void SummonStaff()
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(6);
    }

    /// <summary>
    /// Starts the phase-up animation. The action is added to onPhaseUpEnd and runs when PhaseUpEnd
    /// is called.
    /// </summary>
    public void StartPhaseUp(Action action)
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(7);

        if (action != null)
            onPhaseUpEnd += action;
    }

    /// <summary>
    /// Raises currentPhase first, so callbacks see the new phase. It then runs every queued
    /// callback once.
    /// </summary>
    public void PhaseUpEnd()
    {
        if (!isServer)
            return;

        PhaseUp();
        onPhaseUpEnd?.Invoke();
        onPhaseUpEnd = null;
    }

    public void PhaseUp()
    {
        if (!isServer)
            return;

        currentPhase++;
    }

    /// <summary>
    /// RPCs send an index rather than a prefab. Anything not in the table maps to -1, and clients
    /// spawn nothing for it.
    /// </summary>
    public void CreateAttackFx()
    {
        if (!isServer)
            return;

        RpcOnCreateAttackFx(GetAttackFxIdx(selectedAttackFxPrefab));
    }

    /// <summary>
    /// This index table must stay in step with the switch in RpcOnCreateAttackFx.
    /// </summary>
    public int GetAttackFxIdx(GameObject fxPrefab)
    {
        if (fxPrefab == null)
            return -1;

        if (fxPrefab == attackFxPrefab)
            return 0;

        if (fxPrefab == smallAttackFxPrefab)
            return 1;

        if (fxPrefab == rangeAttackFxPrefab)
            return 2;

        if (fxPrefab == secondAttackFxPrefab)
            return 3;

        if (fxPrefab == attackPointFxPrefab)
            return 4;

        if (fxPrefab == attackPointCycleFxPrefab)
            return 5;

        if (fxPrefab == attackPointDoingFxPrefab)
            return 6;

        return -1;
    }

    [ClientRpc]
    public void RpcOnCreateAttackFx(int idx)
    {
        GameObject prefab = null;
        switch (idx)
        {
            case 0:
            {
                prefab = attackFxPrefab;
                break;
            }
            case 1:
            {
                prefab = smallAttackFxPrefab;
                break;
            }
            case 2:
            {
                prefab = rangeAttackFxPrefab;
                break;
            }
            case 3:
            {
                prefab = secondAttackFxPrefab;
                break;
            }
            case 4:
            {
                prefab = attackPointFxPrefab;
                break;
            }
            case 5:
            {
                prefab = attackPointCycleFxPrefab;
                break;
            }
            case 6:
            {
                prefab = attackPointDoingFxPrefab;
                break;
            }
        }

        if (prefab != null)
        {
            // The effect sits a tiny step below the boss, faces its direction and is parented to
            // it so it follows the boss.
            curAttackFx = SpriteFx.Pool.Spawn(prefab, transform.position + Vector3.down * 0.0001f);
            curAttackFx.Direction = TopdownRigidbody.Direction;
            curAttackFx.SetParent(transform);
        }
    }

    [ClientRpc]
    public void RpcRemoveAttackFx()
    {
        if (curAttackFx)
        {
            curAttackFx.Despawn();
            curAttackFx = null;
        }
    }

    /// <summary>
    /// Resumes whichever coroutine is waiting for the end of the ready animation. Clearing the
    /// callback makes a repeated call do nothing.
    /// </summary>
    public void AttackReadyEndAnimation()
    {
        if (!isServer)
            return;

        onPatternReady?.Invoke();
        onPatternReady = null;
    }

    /// <summary>
    /// Resumes the coroutine waiting for the attack moment, once per setup.
    /// </summary>
    public void AttackAnimation()
    {
        if (!isServer)
            return;

        onPatternAttack?.Invoke();
        onPatternAttack = null;
    }

    /// <summary>
    /// Sends trigger 8 so clients play the battle start animation.
    /// </summary>
    public void BeginBattlePhase()
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(8);
    }

    /// <summary>
    /// Re-enables the dust effect in Update.
    /// </summary>
    public void StartHovering()
    {
        if (!isServer)
            return;

        isHovering = true;
    }

    public void CreatePhaseChangeFx()
    {
        if (!isServer)
            return;

        RpcOnCreatePhaseChangeFx();
    }

    [ClientRpc]
    public void RpcOnCreatePhaseChangeFx()
    {
        var fx = SpriteFx.Pool.Spawn(phaseChangeFxPrefab, transform.position + Vector3.down * 0.0001f);
        fx.SetBodyYPos(TopdownActor.CenterYPos);
    }

    public void CameraEffect()
    {
        if (!isServer)
            return;

        RpcOnCameraEffect();
    }

    [ClientRpc]
    public void RpcOnCameraEffect()
    {
        // Clients get a light impact shake plus a 0.25 s white flash at quarter opacity.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact,
            Vector2.one * 0.075f, 0.2f, 1f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.25f), 0.25f,
            EFlashScreenTImeType.SCALED);
    }

    /// <summary>
    /// Spawns the hovering effect at the boss, at its body centre height.
    /// </summary>
    public void CreateHoveringFxAnimation()
    {
        if (!isServer)
            return;

        CreateHoveringFx(transform.position, TopdownActor.CenterYPos);
    }

    public void CreateHoveringFx(Vector3 pos, float yPos)
    {
        if (!isServer)
            return;

        RpcOnCreateHoveringFx(pos, yPos);
    }

    [ClientRpc]
    public void RpcOnCreateHoveringFx(Vector3 pos, float yPos)
    {
        var fx = SpriteFx.Pool.Spawn(hoveringFxPrefab, pos);
        fx.SetBodyYPos(yPos);
    }

    /// <summary>
    /// Plays the impact effect, then fires impactFireData at the current target. With no target, it
    /// fires at a random point within 5 units.
    /// </summary>
    public void CreateImpactAttack()
    {
        if (!isServer)
            return;

        RpcCreateImpactAttackFx();

        var destPos = transform.position + (Vector3)Random.insideUnitCircle * 5f;
        if (currentTarget)
        {
            destPos = currentTarget.position;
        }

        impactFireData.CreateAttack(EDamageFromType.DirectAttack, 0f, null, false,
            this, transform.position, destPos, 0f);
    }

    [ClientRpc]
    public void RpcCreateImpactAttackFx()
    {
        var fx = SpriteFx.Pool.Spawn(ImpactFxPrefab, transform.position + Vector3.down * 0.0001f);
        fx.SetBodyYPos(TopdownActor.CenterYPos);
    }

    /// <summary>
    /// Starts dying. It disables hovering and movement and decrements canBeTarget so the boss stops
    /// counting as a target. The synced flag moves clients into the die animation.
    /// </summary>
    public void StartDead()
    {
        if (!isServer)
            return;

        isHovering = false;
        isRuningDyingAnimation = true;

        canBeTarget--;
        CanMove = false;
        useSteeringAim = false;
    }

    /// <summary>
    /// Releases the die loop so the animation moves on to PHASE_2_DIE_END.
    /// </summary>
    public void DeadLoopEnd()
    {
        if (!isServer)
            return;

        isRuningDyingAnimation = false;
    }
}
