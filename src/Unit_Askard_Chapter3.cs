/*
 * Runs a flying boss's attack patterns on the server and mirrors their effects, sounds, warnings
 * and animation states to every client through ClientRpc calls and SyncVars. Each Start* entry
 * point checks isServer, records the target and starts one coroutine, which sets CurrentAction
 * while it runs. The coroutines drive animation by index through RpcSetAnimationTrigger, then wait
 * for the animation-event methods (AttackReadyEndAnimation, AttackAnimation) to fire the one-shot
 * onPatternReady and onPatternAttack actions. Tentacle patterns only queue timed points, which
 * Update turns into bullets or lasting tentacles. StartFastMove hands a destination to Update,
 * which eases the boss there and then runs a callback. CancelCurrentAction (server) and
 * OnRpcCancelCurrentAction (clients) undo all of this.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// HardPatternActivated, from IHardPatternUnit, switches the point pattern from four tentacle rays
/// to six and adds three inner homing bullets to the homing pattern.
/// </summary>
[RequireComponent(typeof(UnitAI_Askard_Chapter3))]
public class Unit_Askard_Chapter3 : UnitAvatar, IHardPatternUnit
{
    /// <summary>
    /// Arena centre synced to clients; the point pattern clamps its dash target to ±11 by ±5.5
    /// around it, and the laser clamps its aim to ±7 by ±4.
    /// </summary>
    [SyncVar] public Vector3 centerPoint = Vector3.zero;
    public Vector3 NetworkcenterPoint { get => centerPoint; set => centerPoint = value; }
    /// <summary>
    /// Holds the position captured in Start; the laser pattern always dashes back here when it
    /// finishes.
    /// </summary>
    [Header("Askard")]
    Vector3 defaultPosition = Vector3.zero;

    /// <summary>
    /// Animation triggers for the FSM built in SetAnimationTransition. On each client,
    /// RpcSetAnimationTrigger sets them true by index and OnRpcCancelCurrentAction sets them false.
    /// </summary>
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
    private Trigger skipDramaticDieTrigger = new Trigger();
    /// <summary>
    /// SyncVar, so every client's FSM sees it: true moves IDLE to DARKNESS, and false moves
    /// DARKNESS to DARKNESS_END. Only the Darkness coroutine writes it.
    /// </summary>
    [SyncVar] public bool isRuningDarknessAnimation = false;
    /// <summary>
    /// Set only by StartDead, which lets each client's FSM take the IDLE to DIE edge.
    /// </summary>
    [SyncVar] public bool isRuningDyingAnimation = false;

    /// <summary>
    /// One-shot callbacks that a pattern coroutine installs before waiting. AttackReadyEndAnimation
    /// and AttackAnimation invoke them and then null them, so one animation event releases at most
    /// one wait.
    /// </summary>
    private Action onPatternReady;
    private Action onPatternAttack;

    /// <summary>
    /// Shared buffer for every CircleCastNonAlloc tile probe, so each probe looks at no more than
    /// five colliders.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[5];

    [Header("Fx")]
    public GameObject ImpactFxPrefab;
    public GameObject hoveringFxPrefab;
    public GameObject hoveringDustFxPrefab;
    /// <summary>
    /// Update advances it on the server while hovering; every time it fires, one dust pair is sent
    /// and hoveringFxPointIndex flips between 0 and 1, so both point lists need at least two
    /// entries.
    /// </summary>
    public Timer hoveringDustFxTimer = new Timer(0.2f);
    public List<Vector3> hoveringDustFxPoints_L = new List<Vector3>();
    public List<Vector3> hoveringDustFxPoints_R = new List<Vector3>();
    int hoveringFxPointIndex = 0;
    public GameObject attackFxPrefab;
    public GameObject smallAttackFxPrefab;
    public GameObject rangeAttackFxPrefab;
    public GameObject secondAttackFxPrefab;
    public GameObject attackPointFxPrefab;
    public GameObject attackPointCycleFxPrefab;
    public GameObject attackPointDoingFxPrefab;
    public GameObject selectedAttackFxPrefab;
    /// <summary>
    /// Client-side handle to the attack effect that RpcOnCreateAttackFx spawns and parents to the
    /// boss; RpcRemoveAttackFx despawns it.
    /// </summary>
    SpriteFx curAttackFx;
    /// <summary>
    /// Gates the hovering dust in Update; stomp, darkness and death turn it off while the boss is
    /// not floating.
    /// </summary>
    bool isHovering = true;

    [Header("Fast Move")]
    public float fastMoveSpeed = 60f;
    public float fastMoveMinimumSpeed = 1f;
    /// <summary>
    /// Speed for the current dash. StartFastMove resets it to fastMoveSpeed, and ChangeFastMoveInfo
    /// can override it mid-move.
    /// </summary>
    float curFastMoveSpeed;
    /// <summary>
    /// While a dash runs, the dust timer gets this many times the frame time: with 0.2 s and 4,
    /// dust comes every 0.05 s instead of every 0.2 s.
    /// </summary>
    public float fastMoveHoveringFxTimeMult = 4f;
    public Timer movingFxTimer = new Timer(0.1f);
    /// <summary>
    /// Pause at the start of a dash. StartFastMove resets it, and Update keeps the boss still until
    /// it completes, then plays the move sound. The laser pattern waits movingDelayTimer.time to
    /// stay in step with it.
    /// </summary>
    public Timer movingDelayTimer = new Timer(0.25f, false);
    public Material fastMoveMaterial;
    Vector3 curMovePoint;
    /// <summary>
    /// Callback for the current dash. EndFastMove runs it on arrival; ForceEndFastMove drops it
    /// unrun.
    /// </summary>
    Action onEndFastMove = null;

    [Header("Tentacle")]
    public List<GameObject> tentacleBulletPrefabs = new List<GameObject>();
    public AskardTentacle tentaclePrefab;
    public GameObject tentacleWarningFxPrefab;
    /// <summary>
    /// Fill and wave patterns lay each line from its transform plus tentacleAreaTop up to
    /// tentacleAreaBottom down for vertical lines, or from tentacleAreaRight right to
    /// tentacleAreaLeft left for horizontal ones.
    /// </summary>
    public Vector3 tentacleAttackPoint;
    /// <summary>
    /// Random jitter across the line, within ±tentacleOffset, for every fill and wave point.
    /// </summary>
    public float tentacleOffset = 0.6f;
    public float tentacleAreaTop = 7f;
    public float tentacleAreaBottom = 6f;
    public float tentacleAreaLeft = 11f;
    public float tentacleAreaRight = 11f;
    /// <summary>
    /// PickRemainTentacle never lets a lasting tentacle spawn closer than this to the boss,
    /// measured in 2D.
    /// </summary>
    public float noRemainTentacleRadius = 2f;
    /// <summary>
    /// Lasting tentacles spawned by Update. CancelCurrentAction and Darkness break and forget them.
    /// </summary>
    List<AskardTentacle> tentacleList = new List<AskardTentacle>();

    [Header("Homing Bullet")]
    public GameObject homingBulletPrefab;
    public float homingBulletWarningTime = 1f;
    /// <summary>
    /// Client-side ellipse warnings from RpcCreateHomingAttackWarning, despawned on the next
    /// warning or on cancel.
    /// </summary>
    List<UI_AOEWarning> homingWarningInstances = new List<UI_AOEWarning>();
    /// <summary>
    /// Server list of spawned homing bullets. On cancel, each live bullet's explode module has its
    /// bulletPrefab set to null before the list is cleared.
    /// </summary>
    List<Bullet> createdHomingBulletList = new List<Bullet>();
    public GameObject bulletCreateFxPrefab;

    [Header("Laser Bullet")]
    public GameObject laserBulletPrefab;
    public float laserFireWaitTime = 2f;
    public float laserWarningTime = 1f;
    public GameObject laserReadyFxPrefab;
    public Transform laserReadyFxPoint;
    SpriteFx laserReadyFx;
    /// <summary>
    /// Half-width of the laser sweep: the beam starts this many degrees to one side of the aim and
    /// ends the same amount past it, so 30 gives a 60 degree arc.
    /// </summary>
    public float laserStartAngle = 30f;
    /// <summary>
    /// Angular acceleration of the sweep: the turn speed starts at 0 and grows by this many degrees
    /// per second, every second.
    /// </summary>
    public float laserMoveSpeedAngle = 200f;
    public AskardLaserWarning laserWarningPrefab;
    BulletMoveModule_Laser curLaser;
    /// <summary>
    /// Client line warning that Update keeps rotating toward CurrentLookingPosition until
    /// laserTargetLocked becomes true.
    /// </summary>
    UI_AOEWarning_MeleeAttackLine laserWarningInstance;
    Vector3 laserTargetPoint = Vector3.zero;
    public List<Transform> laserPoints = new List<Transform>();
    /// <summary>
    /// Client-side laser warnings grouped by the index of their laser point; RpcFireLaserWarning
    /// fires one group and empties it.
    /// </summary>
    Dictionary<int, List<AskardLaserWarning>> laserWarnings = new Dictionary<int, List<AskardLaserWarning>>();
    /// <summary>
    /// SyncVar, so every client stops turning its line warning once the server fixes the laser aim.
    /// </summary>
    [SyncVar] public bool laserTargetLocked = false;
    /// <summary>
    /// Replaces the candidate laser positions. LaserCoroutine picks one and sends its index in this
    /// list to clients as the warning key, so the order matters.
    /// </summary>
    public void SetLaserPoints(Transform[] points)
    {
        laserPoints.Clear();
        laserPoints.AddRange(points);
    }

    [Header("Stomp")]
    public MeleeCollision stompCollisionPrefab;
    public float stompWaitTime = 2f;
    public GameObject stompReadyFxPrefab;
    public GameObject stompReadyBackFxPrefab;
    public GameObject stompFxPrefab;
    SpriteFx stompReadyFx;
    SpriteFx stompReadyBackFx;
    public Transform stompReadyFxPoint;
    public Transform stompFxPoint;
    /// <summary>
    /// Written into the z component of the hover position that StompCoroutine passes to
    /// ReqSetPosition before the fall.
    /// </summary>
    public float stompPosition = 4f;
    public float stompPositionAccelSpeed = 5f;
    /// <summary>
    /// Stomp progress: 0 idle, 1 hanging in the air with gravity at zero, 2 landed.
    /// CancelCurrentAction restores gravity only in phase 1.
    /// </summary>
    int stompPhase = 0;
    public GameObject stompBulletPrefab;
    /// <summary>
    /// Bullets in the landing ring, spaced 360 / count degrees apart: 45 degrees for the default 8.
    /// </summary>
    public int stompBulletCount = 8;

    [Header("Darkness")]
    public StudioEventEmitter darknessSoundEvent;
    /// <summary>
    /// How long the per-player laser volleys last, counted by adding each volley's delay rather
    /// than by real time.
    /// </summary>
    public float darknessLineBulletTime = 5f;
    /// <summary>
    /// Spawned once per player, with that player as network owner. The _AllPlayer variant is
    /// spawned with no owner for the closing line sweep.
    /// </summary>
    public AskardDarknessLaser darknessLaserPrefab;
    public AskardDarknessLaser darknessLaserPrefab_AllPlayer;
    /// <summary>
    /// Closing sweep layout: pair i sits i * lastLineDistance + lastLineCenterArea on each side of
    /// the edge centre, and pairs are spawned lastLineDelay apart.
    /// </summary>
    public float lastLineDistance = 1.5f;
    public float lastLineCenterArea = 1.5f;
    public float lastLineDelay = 0.2f;
    public GameObject darknessLineBulletPrefab;
    public GameObject darknessCenterBulletPrefab;
    public GameObject darknessPlayerLightPrefab;

    /// <summary>
    /// Client-side light parented to the local player during darkness, destroyed on end of darkness
    /// or when the client stops.
    /// </summary>
    GameObject darknessPlayerLightInstance;
    /// <summary>
    /// Server flag that player positions are currently confined. Every path that clears it (cancel,
    /// end of darkness, OnStopServer) also resets the confinement on every player.
    /// </summary>
    bool darknessPlayerPrevent = false;

    /// <summary>
    /// SyncVar, so clients can lock the camera relative to it in RpcStartDarkness.
    /// </summary>
    [SyncVar] public Vector3 darknessTeleportPoint = Vector3.zero;
    public Vector3 NetworkdarknessTeleportPoint { get => darknessTeleportPoint; set => darknessTeleportPoint = value; }
    Trigger darknessAnimationTrigger = new Trigger();
    Coroutine curDarknessCoroutine;
    bool darknessTargetReduced = false;

    /// <summary>
    /// Server queue of tentacle points waiting out their delays; Update fires and removes each one
    /// when its timer elapses.
    /// </summary>
    List<TentaclePointData> tentaclePointDataList = new List<TentaclePointData>();

    /// <summary>
    /// Target handed to the latest Start* call. The point pattern aims its first ray at it, and
    /// CreateImpactAttack aims at it.
    /// </summary>
    Transform currentTarget;

    [Header("Tentacle Pattern : Point")]
    public float tentaclePointDistance = 1.5f;
    public float tentaclePointMoveDelay = 0.5f;
    public float tentaclePointAttackDelay = 0.2f;
    /// <summary>
    /// Upper limit of the random angle jitter, in degrees. The point pattern reaches it in five
    /// steps and the line pattern in ten.
    /// </summary>
    public float tentaclePointRandomAngle = 5f;

    [Header("Tentacle Pattern : Line")]
    public float tentacleLineDelay = 0.2f;
    public float tentacleLineMoveDelay = 0.2f;
    /// <summary>
    /// Length of each step of the line pattern's walk; 20 steps of 1.5 reach at most 30 units.
    /// </summary>
    public float tentacleLineMoveLength = 1.5f;
    /// <summary>
    /// Base lane width of the line pattern, scaled by 1.35 before use.
    /// </summary>
    public float tentacleLineDistance = 0.75f;
    Vector3 savedTargetPosition = Vector3.zero;

    [Header("Tentacle Pattern : Fill")]
    public int tentacleCountFillLine = 7;
    public int tentacleCountFillLine_H = 16;
    public float tentacleFillDelay = 1f;
    /// <summary>
    /// One group per SetTentacleLine call. Fill and wave index groups 0 and 1 by direction, so two
    /// groups must be registered, the first made of vertical columns and the second of horizontal
    /// rows.
    /// </summary>
    List<List<Transform>> tentacleFillLines = new List<List<Transform>>();

    /// <summary>
    /// Rectangle, lower-left and upper-right, that lasting tentacles must lie inside; set by
    /// SetTentacleRemainArea.
    /// </summary>
    Vector2 remainArea_lb, remainArea_rt;

    [Header("Tentacle Pattern : Wave")]
    public int tentacleCountWaveLine = 7;
    public int tentacleCountWaveLine_H = 16;
    public float tentacleWaveDelay = 0.25f;
    /// <summary>
    /// Even-indexed (A) and odd-indexed (B) lines of each registered group, which the wave pattern
    /// alternates between.
    /// </summary>
    List<List<Transform>> tentacleWaveLines_A = new List<List<Transform>>();
    List<List<Transform>> tentacleWaveLines_B = new List<List<Transform>>();

    public void SetTentacleRemainArea(Vector2 lb, Vector2 rt)
    {
        remainArea_lb = lb;
        remainArea_rt = rt;
    }

    /// <summary>
    /// Running pattern coroutine; CancelCurrentAction stops it. Darkness and bloody rain keep their
    /// own handles.
    /// </summary>
    Coroutine currentPatternCoroutine;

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
    [Header("Pattern : Bloody Rain")]
    public GameObject bloodRainBulletPrefab;
    Coroutine bloodyRainCoroutine;

    [Header("Sound")]
    public StudioEventEmitter fill_SoundEvent;
    public StudioEventEmitter wave_SoundEvent;
    public StudioEventEmitter Line_SoundEvent;
    public StudioEventEmitter point_SoundEvent;
    public StudioEventEmitter move_SoundEvent;

    /// <summary>
    /// Records whether SetFlyState(true) is in effect, so that every exit path turns it off only
    /// when it was turned on.
    /// </summary>
    bool isFlying = false;

    public bool HardPatternActivated { get; set; } = false;
    /// <summary>
    /// Pattern now running. Fill and wave stop early when it changes, and bloody rain holds its
    /// bullet while it is Darkness.
    /// </summary>
    public Unit_Askard.EAction CurrentAction { get; private set; }
    public bool IsMoving { get; private set; }

    /// <summary>
    /// A queued tentacle position with its own countdown. When the countdown ends, Update spawns a
    /// pooled bullet, or a lasting tentacle if SetRemain was called. The delay defaults to 0.35 s.
    /// </summary>
    private class TentaclePointData
    {
        public Vector3 point;
        Timer delayTimer;

        public bool IsRemain { get; private set; } = false;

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
        /// Forwards to the countdown; the owning Update treats a true result as the moment to fire
        /// and removes the entry.
        /// </summary>
        public bool Update(float deltaTime)
        {
            return delayTimer.Update(deltaTime);
        }
    }

    /// <summary>
    /// Draws every pending tentacle point as a small black sphere in the editor.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.black;
        foreach (TentaclePointData data in tentaclePointDataList)
        {
            Gizmos.DrawWireSphere(data.point, 0.25f);
        }
    }

    /// <summary>
    /// Builds the animation graph. Attack patterns go IDLE, ATTACK_READY, then ATTACK_DOING
    /// (trigger 3) or ATTACK_DOING_CYCLE (trigger 1) and on to ATTACK_END. ATTACK_END and
    /// ATTACK_SECOND list their trigger-gated edges before an always-true edge back to IDLE, and
    /// laser, wave and darkness each form their own chain out of IDLE.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> metaDatas = new List<FSMTransitionMetadata>();

        // Dying starts only from IDLE, driven by the SyncVar that StartDead sets.
        metaDatas.Add(new FSMTransitionMetadata("IDLE", "DIE", new FSMTransitionCriteria(() =>
        {
            return isRuningDyingAnimation;
        }), false));

        // From any state, the skip trigger jumps straight to DIE_END.
        metaDatas.Add(new FSMTransitionMetadata("ANY", "DIE_END", new FSMTransitionCriteria(() =>
        {
            return skipDramaticDieTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("IDLE", "ATTACK_READY", new FSMTransitionCriteria(() =>
        {
            return attackReadyTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_DOING", new FSMTransitionCriteria(() =>
        {
            return attackDoingTrigger.IsTriggered();
        }), true));

        // The point pattern takes this looping branch with trigger 1 and leaves it with trigger 2;
        // line, fill and wave use ATTACK_DOING.
        metaDatas.Add(new FSMTransitionMetadata("ATTACK_READY", "ATTACK_DOING_CYCLE", new FSMTransitionCriteria(() =>
        {
            return attackDoingCycleTrigger.IsTriggered();
        }), true));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_DOING_CYCLE", "ATTACK_DOING_CYCLE_END", new FSMTransitionCriteria(() =>
        {
            return attackDoingCycleEndTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_DOING", "ATTACK_END", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_DOING_CYCLE_END", "ATTACK_END", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        // Trigger 4, the line pattern's odd-numbered swing, enters ATTACK_SECOND without passing
        // through ATTACK_READY.
        metaDatas.Add(new FSMTransitionMetadata("IDLE", "ATTACK_SECOND", new FSMTransitionCriteria(() =>
        {
            return attackSecondTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_END", "ATTACK_READY", new FSMTransitionCriteria(() =>
        {
            return attackReadyTrigger.IsTriggered();
        })));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_END", "ATTACK_SECOND", new FSMTransitionCriteria(() =>
        {
            return attackSecondTrigger.IsTriggered();
        })));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_SECOND", "ATTACK_READY", new FSMTransitionCriteria(() =>
        {
            return attackReadyTrigger.IsTriggered();
        })));

        metaDatas.Add(new FSMTransitionMetadata("ATTACK_SECOND", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("IDLE", "RANGEATTACK", new FSMTransitionCriteria(() =>
        {
            return rangeAttackTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("RANGEATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("IDLE", "LASER_BEGIN", new FSMTransitionCriteria(() =>
        {
            return laserAttackTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("LASER_BEGIN", "LASER_LOOP", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("LASER_LOOP", "LASER_END", new FSMTransitionCriteria(() =>
        {
            return laserEndTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("LASER_END", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        metaDatas.Add(new FSMTransitionMetadata("IDLE", "WAVE_BEGIN", new FSMTransitionCriteria(() =>
        {
            return stompAttackTrigger.IsTriggered();
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("WAVE_BEGIN", "WAVE_FALL", new FSMTransitionCriteria(() =>
        {
            return stompStartTrigger.IsTriggered();
        }), false));

        // Landing follows the rigidbody's grounded state, the same condition StompCoroutine waits
        // on before it spawns damage.
        metaDatas.Add(new FSMTransitionMetadata("WAVE_FALL", "WAVE_LANDING", new FSMTransitionCriteria(() =>
        {
            return TopdownRigidbody.IsGrounded;
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("WAVE_LANDING", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("IDLE", "DARKNESS", new FSMTransitionCriteria(() =>
        {
            return isRuningDarknessAnimation;
        }), false));

        metaDatas.Add(new FSMTransitionMetadata("DARKNESS", "DARKNESS_END", new FSMTransitionCriteria(() =>
        {
            return !isRuningDarknessAnimation;
        })));

        metaDatas.Add(new FSMTransitionMetadata("DARKNESS_END", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        })));

        return metaDatas;
    }

    protected override void Start()
    {
        base.Start();

        // The home point for the laser pattern's return dash.
        defaultPosition = transform.position;
    }

    protected override void Update()
    {
        base.Update();

        // Runs on every instance: until the server locks the aim, the laser line warning turns
        // toward CurrentLookingPosition each frame.
        if (laserWarningInstance && !laserTargetLocked)
        {
            Vector3 delta = (Vector3)CurrentLookingPosition - laserReadyFxPoint.position;
            laserWarningInstance.SetAngle(BratavexUtility.GetAngleFromVector(delta.normalized));
        }

        // Everything below is server-only simulation; clients receive it through RPCs.
        if (isServer == false)
        {
            return;
        }

        // hovering fx
        if (isHovering)
        {
            // Timer at 0.2 s: one dust pair every 0.2 s while still, every 0.05 s while dashing
            // with the multiplier of 4.
            if (hoveringDustFxTimer.Update(Time.deltaTime * (IsMoving == false ? 1f : fastMoveHoveringFxTimeMult)))
            {
                RpcCreateHoveringDust(hoveringFxPointIndex);

                ++hoveringFxPointIndex;
                hoveringFxPointIndex %= 2;
            }
        }

        // Fires each pending tentacle whose delay has elapsed. RemoveAt(i--) lets the loop revisit
        // the index that the next entry shifts into.
        if (tentaclePointDataList.Count > 0)
        {
            for (int i = 0; i < tentaclePointDataList.Count; ++i)
            {
                if (tentaclePointDataList[i].Update(Time.deltaTime))
                {
                    TentaclePointData pointData = tentaclePointDataList[i];

                    // Every point shows the warning effect on clients, lasting or not.
                    RpcCreateTentacleFx(pointData.point);

                    if (pointData.IsRemain)
                    {
                        // Lasting tentacles go under the boss's parent, are network-spawned, and
                        // keep a reference so they can be broken later.
                        AskardTentacle tentacle = Instantiate(tentaclePrefab, pointData.point, Quaternion.identity, transform.parent);
                        NetworkServer.Spawn(tentacle.gameObject);
                        tentacle.ownerAI = GetComponent<UnitAI_BossBasic>();
                        tentacle.SetDamage(RequestStandardDamage() * tentacleMeleeDamage, RequestStandardDamage() * tentacleRangeDamage);
                        tentacleList.Add(tentacle);
                    }
                    else
                    {
                        // Ordinary points become a pooled bullet of a random type from
                        // tentacleBulletPrefabs, placed at the point, so that list must not be
                        // empty.
                        Bullet.Pool.Spawn(tentacleBulletPrefabs[UnityEngine.Random.Range(0, tentacleBulletPrefabs.Count)], pointData.point, false, EDamageFromType.DirectAttack,
                            "BasicAttack", RequestStandardDamage() * tentacleDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, pointData.point, pointData.point, null, null, 0f).SetOwner(this);
                    }

                    tentaclePointDataList.RemoveAt(i--);
                }
            }
        }

        // fast move
        if (IsMoving)
        {
            // Start-of-dash pause: the boss holds still until the delay timer completes, and the
            // move sound plays on the frame it does.
            if (!movingDelayTimer.Check())
            {
                if (movingDelayTimer.Update(Time.deltaTime))
                {
                    RpcPlayMoveSoundEvent();
                }
                return;
            }

            Vector3 delta = curMovePoint - transform.position;

            // Trail silhouettes appear only while more than 0.5 units remain.
            if (delta.magnitude > 0.5f)
            {
                if (movingFxTimer.Update(Time.deltaTime))
                {
                    RpcCreateSilFx();
                }
            }

            // Eases toward the goal: the step is 10% of the remaining distance times the dash
            // speed, with a floor at fastMoveMinimumSpeed. With 10 units left at speed 60, that is
            // 1 × 60 = 60 units/s; with 1 unit left it is 6 units/s.
            Vector3 deltaPos = Vector3.Lerp(transform.position, curMovePoint, 0.1f) - transform.position;
            TopdownRigidbody.RequestMove((deltaPos.normalized) * Mathf.Clamp(deltaPos.magnitude * curFastMoveSpeed, fastMoveMinimumSpeed, float.MaxValue) * Time.deltaTime);

            // The dash counts as arrived within 0.75 units, so the boss stops short of
            // curMovePoint by up to that much.
            if (delta.magnitude <= 0.75f)
            {
                EndFastMove();
            }
        }
    }

    #region Override

    /// <summary>
    /// Server teardown of whatever pattern is running. It releases player confinement and flight,
    /// drops the dash without its callback, discards pending and lasting tentacles, the laser,
    /// homing bullets and all bullets, stops every coroutine, restores stomp gravity, and clears
    /// callbacks and effects.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Only undoes the confinement when darkness applied it, mirroring the release in Darkness.
        if(darknessPlayerPrevent == true)
        {
            darknessPlayerPrevent = false;
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner && spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer)
                {
                    spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer.ResetPreventPositionServerAuthority();
                }
            }
        }

        if(isFlying)
        {
            TopdownRigidbody.SetFlyState(false);
        }
        isFlying = false;
        TopdownRigidbody.canMoveThroughTileLayer = false;
        laserTargetLocked = false;

        // Force-ending skips onEndFastMove, so a cancelled pattern never runs its arrival
        // callback.
        if (IsMoving)
        {
            ForceEndFastMove();
        }

        // Pending points are dropped before they fire; lasting tentacles already spawned are
        // broken.
        tentaclePointDataList.Clear();
        foreach (AskardTentacle tentacle in tentacleList)
        {
            if (tentacle != null)
            {
                tentacle.BreakForce();
            }
        }
        tentacleList.Clear();

        if (curLaser && curLaser.Bullet.IsSpawned)
        {
            curLaser.Bullet.DestroySelf();
        }
        curLaser = null;

        foreach (Bullet createdBullet in createdHomingBulletList)
        {
            if (createdBullet != null && createdBullet.IsSpawned)
            {
                BulletDestroyModule_Explode module = createdBullet.DestroyModule as BulletDestroyModule_Explode;
                if (module != null)
                {
                    module.bulletPrefab = null;
                }
            }
        }
        createdHomingBulletList.Clear();

        DespawnAllBullet();

        if (currentPatternCoroutine != null)
        {
            StopCoroutine(currentPatternCoroutine);
            currentPatternCoroutine = null;
        }

        if (curDarknessCoroutine != null)
        {
            StopCoroutine(curDarknessCoroutine);
            curDarknessCoroutine = null;
            if (darknessTargetReduced)
            {
                darknessTargetReduced = false;
                StopInvulnerable();
                canBeTarget++;
                RpcSetShadow(true);
                isRuningDarknessAnimation = false;
                isHovering = true;
                RpcOnEndDarkness();
            }
        }

        if (bloodyRainCoroutine != null)
        {
            StopCoroutine(bloodyRainCoroutine);
            bloodyRainCoroutine = null;
        }

        // A stomp cancelled in mid-air would leave gravity at zero, so gravity scale and hovering
        // come back only in phase 1.
        if (stompPhase == 1)
        {
            stompPhase = 0;
            TopdownRigidbody.SetGravityVelocityAndScale(0f, 1f);
            isHovering = true;
        }

        // Clearing the callbacks means a late animation event after cancel does nothing.
        selectedAttackFxPrefab = null;
        onPatternReady = null;
        onPatternAttack = null;
        CurrentAction = Unit_Askard.EAction.None;
        RpcRemoveAttackFx();
    }

    /// <summary>
    /// Client side of cancel: clears every animation trigger so the FSM cannot run a stale
    /// transition, and despawns the warnings and ready effects that only clients hold.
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
            for (int i = 0; i < homingWarningInstances.Count; i++)
            {
                homingWarningInstances[i].Despawn();
            }
            homingWarningInstances.Clear();
        }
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
        if (stompReadyBackFx)
        {
            stompReadyBackFx.Despawn();
            stompReadyBackFx = null;
        }
    }

    #endregion Override

    #region Fast Move

    /// <summary>
    /// Ignored if a dash is already running or off the server. It resets the start-of-dash pause
    /// and the speed, and stores the arrival callback.
    /// </summary>
    public void StartFastMove(Vector3 movePos, Action endAction = null)
    {
        if (IsMoving)
        {
            return;
        }

        if (!isServer)
        {
            return;
        }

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
    /// Only works on a dash already started. ignoreDelay sets the delay timer's Ratio to 1 so the
    /// move skips its starting pause; the point pattern uses this with speed 150.
    /// </summary>
    public void ChangeFastMoveInfo(float speed, bool ignoreDelay)
    {
        if (!IsMoving)
        {
            return;
        }

        if (!isServer)
        {
            return;
        }

        if (ignoreDelay)
        {
            movingDelayTimer.Ratio = 1f;
        }

        curFastMoveSpeed = speed;
    }

    /// <summary>
    /// Clears IsMoving before the callback runs, so the callback can start a new dash.
    /// </summary>
    void EndFastMove()
    {
        if (!IsMoving)
        {
            return;
        }

        if (!isServer)
        {
            return;
        }

        IsMoving = false;

        onEndFastMove?.Invoke();
        onEndFastMove = null;
    }

    /// <summary>
    /// Ends the dash without running its callback; used by timeouts and cancel.
    /// </summary>
    void ForceEndFastMove()
    {
        if (!IsMoving)
        {
            return;
        }

        if (!isServer)
        {
            return;
        }

        IsMoving = false;

        onEndFastMove = null;
    }

    #endregion Fast Move

    #region Darkness

    /// <summary>
    /// Kept in curDarknessCoroutine rather than currentPatternCoroutine, so cancel stops it through
    /// its own handle.
    /// </summary>
    public void StartDarkness(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        curDarknessCoroutine = StartCoroutine(Darkness());
    }

    /// <summary>
    /// Client start of darkness: the camera locks 2 units below the synced teleport point, the
    /// light and ambient darken, and any old player light is replaced with one on the local player.
    /// </summary>
    [ClientRpc]
    public void RpcStartDarkness()
    {
        darknessAnimationTrigger.SetValue(true);

        if(darknessSoundEvent)
        {
            darknessSoundEvent.Play();
        }

        GameCamera.Instance.targetTracker.LockPosition(darknessTeleportPoint + Vector3.down * 2f);
        GameCamera.Instance.sunAndMoon.dayCycle.SetCustomLightColor(new Color(0.12f, 0.05f, 0.05f, 1f), false, 0.75f);
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1f, 1f, 1f, 0.25f));

        if (CombatManager.Instance && CombatManager.Instance.CurrentPlayer)
        {
            if (darknessPlayerLightInstance)
            {
                Destroy(darknessPlayerLightInstance);
                darknessPlayerLightInstance = null;
            }
            darknessPlayerLightInstance = Instantiate(darknessPlayerLightPrefab, CombatManager.Instance.CurrentPlayer.transform);
            darknessPlayerLightInstance.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Reverses RpcStartDarkness: removes the player light and restores the camera lock, light
    /// colour and full ambient alpha.
    /// </summary>
    [ClientRpc]
    public void RpcOnEndDarkness()
    {
        if (darknessPlayerLightInstance)
        {
            Destroy(darknessPlayerLightInstance);
            darknessPlayerLightInstance = null;
        }

        GameCamera.Instance.targetTracker.UnlockPosition();
        GameCamera.Instance.sunAndMoon.dayCycle.ResetCustomLightColor();
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1f, 1f, 1f, 1f));
    }

    [ClientRpc]
    public void RpcSetShadow(bool value)
    {
        TopdownActor.SetActiveShadow(value);
    }

    /// <summary>
    /// Darkness sequence. Dash to the teleport point, become untargetable and invulnerable, confine
    /// players, clear the field, fire a timed volley of edge lasers at each player, then a closing
    /// line sweep and a centre bullet. After that it returns, restores the camera, releases
    /// players, and finally becomes targetable again.
    /// </summary>
    IEnumerator Darkness()
    {
        CurrentAction = Unit_Askard.EAction.Darkness;

        // A pending bloody-rain bullet is cancelled so it cannot land during darkness.
        if (bloodyRainCoroutine != null)
        {
            StopCoroutine(bloodyRainCoroutine);
            bloodyRainCoroutine = null;
        }

        // The dash gets at most 0.75 s; if it has not arrived by then it is force-ended.
        StartFastMove(darknessTeleportPoint);

        float timer = 0f;
        while (IsMoving)
        {
            timer += Time.deltaTime;
            if(timer > 0.75f)
            {
                ForceEndFastMove();
                break;
            }
            yield return null;
        }

        // Paired with canBeTarget++ at the end; a cancel mid-sequence restores it instead.
        canBeTarget--;
        darknessTargetReduced = true;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));


        // Play box around the teleport point: with the point at (0,0), x runs from −10 to 10 and y
        // from −7.625 to 3.625.
        float top = darknessTeleportPoint.y + (3.625f), bottom = darknessTeleportPoint.y - (7.625f), right = darknessTeleportPoint.x + 10f, left = darknessTeleportPoint.x - 10f;

        // Every player's position is confined to the box on the server until released.
        if (!darknessPlayerPrevent)
        {
            darknessPlayerPrevent = true;
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner && spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer)
                {
                    spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer.PreventPositionServerAuthority(new Vector3(left, bottom), new Vector3(right, top));
                }
            }
        }

        StartInvulnerable();
        RpcStartDarkness();
        yield return new WaitForSeconds(0.5f);

        // After a 0.5 s lead-in, lasting tentacles and all bullets are cleared before the darkness
        // animation starts.
        foreach (AskardTentacle tentacle in tentacleList)
        {
            if (tentacle != null)
            {
                tentacle.BreakForce();
            }
        }
        tentacleList.Clear();
        DespawnAllBullet();

        isRuningDarknessAnimation = true;
        isHovering = false;
        RpcSetShadow(false);

        yield return new WaitForSeconds(1.5f);

        // The pattern counter stops at 1, so this body runs exactly once.
        int patternCount = 0;
        while (patternCount < 1)
        {
            timer = 0f;
            while (timer < darknessLineBulletTime)
            {
                // One random edge per volley, shared by every player: 0 bottom, 1 left, 2 top, 3
                // right.
                int randomChosenSide = UnityEngine.Random.Range(0, 4);

                foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
                {
                    if (player)
                    {
                        // Each player's position, jittered up to 1 unit and clamped into the box,
                        // is snapped onto the chosen edge. For edge 1 the laser sits at x = left,
                        // level with the player, rotated −90.
                        Vector3 playerPos = player.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0f, 1f);
                        playerPos.x = Mathf.Clamp(playerPos.x, left, right);
                        playerPos.y = Mathf.Clamp(playerPos.y, bottom, top);
                        Vector3 newPos = playerPos;
                        float zRotation = 0f;
                        switch (randomChosenSide)
                        {
                            case 0:
                                newPos.y = bottom;
                                zRotation = 0f;
                                break;

                            case 1:
                                newPos.x = left;
                                zRotation = -90f;
                                break;

                            case 2:
                                newPos.y = top;
                                zRotation = 180f;
                                break;

                            case 3:
                                newPos.x = right;
                                zRotation = 90f;
                                break;
                        }

                        AskardDarknessLaser laser = Instantiate(darknessLaserPrefab, newPos, Quaternion.identity);
                        laser.Initialize(this, darknessLaserDamage, zRotation, 0.4f);
                        // Spawned with the player as owner, so that player's client has authority
                        // over its own laser.
                        NetworkServer.Spawn(laser.gameObject, player.gameObject);
                    }
                }

                // The volley gap shrinks from 1.25 s to 0.45 s, reaching the minimum at 85% of
                // darknessLineBulletTime. With 5 s, the first gap is 1.25 s; at timer 1.25 it is
                // about 1.02 s.
                float t = timer / darknessLineBulletTime;
                float delay = Mathf.Lerp(1.25f, 0.45f, Mathf.Clamp(t / 0.85f, 0f, 1f));

                timer += (delay);

                yield return new WaitForSeconds(delay);
            }

            yield return new WaitForSeconds(1f);

            // Closing sweep from a random edge; the left and right edge centres sit 2 units below
            // the teleport point.
            int lastDir = UnityEngine.Random.Range(0, 4);
            Vector3 lineCenterPos = Vector3.zero;
            switch (lastDir)
            {
                case 0:
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, bottom);
                    break;
                case 1:
                    lineCenterPos = new Vector3(left, darknessTeleportPoint.y - 2f);
                    break;

                case 2:
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, top);
                    break;

                case 3:
                    lineCenterPos = new Vector3(right, darknessTeleportPoint.y - 2f);
                    break;
            }

            // Pairs run from the outermost (i = 3) inward, one on each side of the centre. With
            // both spacings at 1.5, the offsets are ±6, ±4.5, ±3 and ±1.5. The last Initialize
            // argument, lastLineDelay × i + 1, shrinks by the 0.2 s spawn spacing, so every pair
            // reaches the end of that interval together: i = 3 spawned at 0 gets 1.6, i = 0
            // spawned at 0.6 gets 1.0.
            for (int i = 4 - 1; i >= 0; i--)
            {
                for (int j = 1; j >= -1; j -= 2)
                {
                    Vector3 lineDir = Vector3.zero;
                    float zRot = 0;
                    switch (lastDir)
                    {
                        case 0:
                            lineDir = Vector3.right;
                            zRot = 0f;
                            break;

                        case 2:
                            lineDir = Vector3.right;
                            zRot = 180f;
                            break;

                        case 1:
                            lineDir = Vector3.up;
                            zRot = -90f;
                            break;

                        case 3:
                            lineDir = Vector3.up;
                            zRot = 90f;
                            break;
                    }
                    Vector3 summonPos = (lineCenterPos + (lineDir * i * lastLineDistance + lineDir * lastLineCenterArea) * j);
                    AskardDarknessLaser laser = Instantiate(darknessLaserPrefab_AllPlayer, summonPos, Quaternion.identity);
                    laser.Initialize(this, darknessLaserDamage, zRot, lastLineDelay * i + 1f);
                    NetworkServer.Spawn(laser.gameObject);
                }
                yield return new WaitForSeconds(lastLineDelay);
            }

            yield return new WaitForSeconds(0.5f);

            // The centre bullet starts one unit beyond the chosen edge and is aimed 5 units along
            // angle −90 × lastDir.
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
            Bullet.Pool.Spawn(darknessCenterBulletPrefab, lineCenterPos, false, EDamageFromType.DirectAttack,
                "BasicAttack", RequestStandardDamage() * darknessCenterBulletDamage, 75, 8.5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, lineCenterPos, lineCenterPos + BratavexUtility.GetVector3FromAngle(-90f * lastDir) * 5f);

            patternCount++;
        }

        // Snaps the boss back to the teleport point before the wind-down.
        ReqSetPosition(darknessTeleportPoint, true);

        // The world stays dark 3 s more, then lights return and players are released. After 2 s
        // more, invulnerability, targeting, shadow and hovering come back and the SyncVar ends the
        // darkness animation.
        yield return new WaitForSeconds(3f);
        RpcOnEndDarkness();
        if (darknessPlayerPrevent)
        {
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner && spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer)
                {
                    spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer.ResetPreventPositionServerAuthority();
                }
            }

            darknessPlayerPrevent = false;
        }

        yield return new WaitForSeconds(2f);

        StopInvulnerable();
        darknessTargetReduced = false;
        canBeTarget++;
        RpcSetShadow(true);
        isRuningDarknessAnimation = false;
        isHovering = true;

        CurrentAction = Unit_Askard.EAction.None;
    }

    #endregion Darkness

    #region Tentacle

    /// <summary>
    /// If the server stops during darkness, the player confinement is still released.
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();

        if (darknessPlayerPrevent)
        {
            darknessPlayerPrevent = false;
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner && spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer)
                {
                    spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer.ResetPreventPositionServerAuthority();
                }
            }
        }
    }

    /// <summary>
    /// Restores the camera lock, light colour and ambient, and removes the player light, so a
    /// client leaving mid-darkness is not left dark.
    /// </summary>
    public override void OnStopClient()
    {
        base.OnStopClient();

        if (darknessPlayerLightInstance)
        {
            Destroy(darknessPlayerLightInstance);
            darknessPlayerLightInstance = null;
        }
        GameCamera.Instance.targetTracker.UnlockPosition();
        GameCamera.Instance.sunAndMoon.dayCycle.ResetCustomLightColor();
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1f, 1f, 1f, 1f));
    }

    /// <summary>
    /// Marks up to remainCount random points as lasting. Callers pass a copy of their list. This
    /// method removes entries from the copy, while SetRemain changes the shared point objects, so
    /// the caller's own list still spawns every point.
    /// </summary>
    void PickRemainTentacle(List<TentaclePointData> tentacleList, int remainCount)
    {
        {
            for (int i = 0; i < tentacleList.Count;)
            {
                TentaclePointData data = tentacleList[i];
                // Drops candidates outside the lasting-tentacle rectangle, and any within
                // noRemainTentacleRadius of the boss.
                if (remainArea_lb.x > data.point.x || remainArea_lb.y > data.point.y ||
                    remainArea_rt.x < data.point.x || remainArea_rt.y < data.point.y)
                {
                    tentacleList.RemoveAt(i);
                    continue;
                }

                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next entry into slot i.
                bool bigger = true;
                if (((Vector2)(data.point - transform.position)).magnitude < noRemainTentacleRadius)
                {
                    tentacleList.RemoveAt(i);
                    bigger = false;
                }

                if (bigger)
                {
                    ++i;
                }
            }
        }

        // Stops early when fewer candidates remain than requested. Removing each pick means no
        // point is marked twice.
        for (int i = 0; i < remainCount; i++)
        {
            if (tentacleList.Count <= 0)
            {
                break;
            }

            TentaclePointData data = tentacleList.GetRandom();
            data.SetRemain();
            tentacleList.Remove(data);
        }
    }

    [ClientRpc]
    public void RpcCreateTentacleFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(tentacleWarningFxPrefab, pos);
    }

    public void StartTentacle_Point(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentaclePointCoroutine());
    }

    /// <summary>
    /// Three cycles. Each faces the target and waits for the ready animation, then enters the
    /// looping pose and dashes fast to the clamped target. After the loop ends it waits for the
    /// attack event and erupts a ray pattern from the new spot.
    /// </summary>
    public IEnumerator TentaclePointCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Point;

        int attackCount = 3;
        int count = 0;
        while (count < attackCount)
        {
            if (count != 0)
            {
                yield return new WaitForSeconds(tentaclePointMoveDelay);
            }

            Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(delta.x));
            RpcSetAnimationTrigger(0);

            bool isReady = false;
            onPatternReady = () => { isReady = true; };
            while (isReady == false)
            {
                yield return null;
            }

            RpcSetAnimationTrigger(1);

            // The first cycle uses the opening effect and a 0.5 s hold; later cycles use the cycle
            // effect and 0.25 s. CreateAttackFx sends whichever prefab is selected.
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

            Vector3 summonPos = CurrentLookingPosition;
            summonPos.x = Mathf.Clamp(summonPos.x, centerPoint.x - 11f, centerPoint.x + 11f);
            summonPos.y = Mathf.Clamp(summonPos.y, centerPoint.y - 5.5f, centerPoint.y + 5.5f);

            StartFastMove(summonPos);

            ChangeFastMoveInfo(150f, true);

            // The dash gets at most 1 s before it is force-ended.
            float moveTime = 0f;
            while (IsMoving)
            {
                moveTime += Time.deltaTime;
                if(moveTime > 1f)
                {
                    ForceEndFastMove();
                    break;
                }
                yield return null;
            }

            yield return new WaitForSeconds(tentaclePointAttackDelay);

            RpcSetAnimationTrigger(2);

            bool isStartAttack = false;
            // When the attack event arrives, the held attack effect is swapped for the doing
            // effect, if one is assigned.
            onPatternAttack = () =>
            {
                isStartAttack = true;
                if (attackPointDoingFxPrefab != null)
                {
                    RpcRemoveAttackFx();
                    RpcCreateAttackPointDoingFx();
                }
            };

            while (isStartAttack == false)
            {
                yield return null;
            }

            // Only the middle cycle (count 1) leaves a lasting tentacle.
            CreateTentacle_Point(count == 1 ? 1 : 0);
            RpcPlayPointSoundEvent();

            count++;
        }

        yield return new WaitForSeconds(1f);

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateAttackPointDoingFx()
    {
        SpriteFx spriteFx = SpriteFx.Pool.Spawn(attackPointDoingFxPrefab, transform.position + Vector3.down * 0.0001f);
        spriteFx.Direction = TopdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcPlayPointSoundEvent()
    {
        point_SoundEvent.Play();
    }

    /// <summary>
    /// Builds rays of tentacle points outward from the boss: 4 rays at 90° steps, or 6 at 60° on
    /// hard, starting at the target's angle, or at 0 or 45° when there is no target. Each ray grows
    /// up to 15 points and stops for good at the first tile.
    /// </summary>
    public void CreateTentacle_Point(int remainCount)
    {
        int startIndex = UnityEngine.Random.Range(0, 2);
        int roundTryingCount = 15;
        List<Vector3> eachRoundCenter = new List<Vector3>();
        List<TentaclePointData> checkedList = new List<TentaclePointData>();
        Dictionary<int, Vector3> lastRoundCenter = new Dictionary<int, Vector3>();
        Dictionary<int, bool> randomAngleCut = new Dictionary<int, bool>();

        // Holds only the boss position, so the outer loop runs once.
        eachRoundCenter.Add(transform.position);
        float firstAngle = 45f * startIndex;

        if (currentTarget != null)
        {
            firstAngle = BratavexUtility.GetAngle(currentTarget.position - transform.position);
        }

        int roundCount = 4;
        float roundAngle = 90f;
        if (HardPatternActivated)
        {
            roundCount = 6;
            roundAngle = 60f;
        }

        foreach (Vector3 center in eachRoundCenter)
        {
            for (int index = 0; index < roundCount; index++)
            {
                if (!randomAngleCut.ContainsKey(index))
                {
                    randomAngleCut.Add(index, false);
                }

                if (!lastRoundCenter.ContainsKey(index))
                {
                    lastRoundCenter.Add(index, center);
                }

                float randomAngle = 0f;
                float addAngle = index * roundAngle;

                for (int circleCount = 0; circleCount < roundTryingCount; circleCount++)
                {
                    if (randomAngleCut[index])
                    {
                        break;
                    }

                    Vector3 angle = BratavexUtility.GetVector3FromAngle(firstAngle + addAngle + UnityEngine.Random.Range(-randomAngle, randomAngle));

                    // Each point continues from the last one on its ray. The first is pulled back
                    // by half, so with a spacing of 1.5 the points lie 0.75, 2.25, 3.75 and so on
                    // from the boss.
                    Vector3 summonPoint = lastRoundCenter[index] + angle * tentaclePointDistance;
                    if (circleCount == 0)
                    {
                        summonPoint -= angle * tentaclePointDistance * 0.5f;
                    }

                    bool isValidSummon = true;

                    // Any tile under the point cuts its ray: randomAngleCut stops all later tries
                    // for that index.
                    int count = Physics2D.CircleCastNonAlloc(summonPoint, 0.1f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.TileLayerMask);
                    for (int i = 0; i < count; i++)
                    {
                        if (CombatManager.Instance.IsTile(hits[i].transform.gameObject))
                        {
                            isValidSummon = false;
                            randomAngleCut[index] = true;
                            break;
                        }
                    }

                    // Jitter is used before it grows, so with a limit of 5 the tries get 0, ±1, ±2
                    // and so on up to ±5 degrees.
                    randomAngle += tentaclePointRandomAngle / 5f;
                    if (randomAngle >= tentaclePointRandomAngle)
                    {
                        randomAngle = tentaclePointRandomAngle;
                    }

                    if (isValidSummon == false)
                    {
                        continue;
                    }

                    // Delays of 0.05 s per step make each ray erupt outward; the fifteenth point
                    // fires 0.7 s after the first.
                    TentaclePointData data = new TentaclePointData(summonPoint, circleCount * 0.05f);
                    checkedList.Add(data);
                    lastRoundCenter[index] = summonPoint;
                }
            }
        }

        if (remainCount > 0)
        {
            List<TentaclePointData> filteredList = new List<TentaclePointData>(checkedList.ToArray());
            PickRemainTentacle(filteredList, remainCount);
        }

        tentaclePointDataList.AddRange(checkedList);
    }

    public void StartTentacle_Line(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleLineCoroutine());
    }

    /// <summary>
    /// Three swings. Swings 0 and 2 wait for the ready animation and use trigger 3; swing 1 uses
    /// the second attack (trigger 4) without the ready wait. Each swing walks a path toward the
    /// target and lines both sides of it with tentacles that fire in order along the path.
    /// </summary>
    public IEnumerator TentacleLineCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Line;

        int lineCount = 3;
        int count = 0;
        while (count < lineCount)
        {
            if (count != 0)
            {
                yield return new WaitForSeconds(tentacleLineDelay);
            }

            Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(delta.x));

            if (count % 2 == 0)
            {
                RpcSetAnimationTrigger(0);

                bool isReady = false;
                onPatternReady = () => { isReady = true; };
                while (isReady == false)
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

            bool isStartAttack = false;

            onPatternAttack = () => { isStartAttack = true; };
            while (isStartAttack == false)
            {
                yield return null;
            }

            Vector3 originPoint = transform.position;

            // The walk follows the direction to the target, with jitter of 0, ±0.5, ±1 and so on,
            // up to the limit after ten steps. It ends at the first tile or after 20 steps.
            float randomAngle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)originPoint).normalized);
            List<Vector3> linePoints = new List<Vector3>();

            float currentRandomAngle = 0f;

            for (int i = 0; i < 20; i++)
            {
                bool isBlock = false;
                originPoint += BratavexUtility.GetVector3FromAngle(randomAngle + UnityEngine.Random.Range(-currentRandomAngle, currentRandomAngle)) * tentacleLineMoveLength;

                int hitCount = Physics2D.CircleCastNonAlloc(originPoint, 0.1f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.TileLayerMask);
                for (int a = 0; a < hitCount; a++)
                {
                    if (CombatManager.Instance.IsTile(hits[a].transform.gameObject))
                    {
                        isBlock = true;
                        break;
                    }
                }

                currentRandomAngle += tentaclePointRandomAngle / 10f;
                if (currentRandomAngle >= tentaclePointRandomAngle)
                {
                    currentRandomAngle = tentaclePointRandomAngle;
                }

                if (isBlock)
                {
                    break;
                }

                linePoints.Add(originPoint);
            }

            List<TentaclePointData> checkedList = new List<TentaclePointData>();

            // Lane half-width: 0.75 × 1.35 = 1.0125.
            float offsetDistance = tentacleLineDistance;
            offsetDistance *= 1.35f;

            Vector3 latestPos = transform.position;
            int index = 0;

            foreach (Vector3 wpos in linePoints)
            {
                index++;
                float angle = BratavexUtility.GetAngle(wpos - latestPos);

                // Three points per path step. The side points at ±90° lie 1.0125 + 0.1 × step out,
                // so the lane widens (1.1125 at step 1). The middle point sits half a width, about
                // 0.51, ahead along the path.
                for (int i = -90; i <= 90; i += 90)
                {
                    Vector3 summonPoint = wpos + BratavexUtility.GetVector3FromAngle(angle + i) * (i != 0 ? offsetDistance + ((0.1f) * index) : offsetDistance * 0.5f);

                    bool isValidSummon = true;

                    int hitCount = Physics2D.CircleCastNonAlloc(summonPoint, 0.25f, Vector2.zero, hits, float.PositiveInfinity, CombatManager.TileLayerMask);
                    for (int a = 0; a < hitCount; a++)
                    {
                        if (CombatManager.Instance.IsTile(hits[a].transform.gameObject))
                        {
                            isValidSummon = false;
                            break;
                        }
                    }

                    if (isValidSummon == false)
                    {
                        continue;
                    }

                    // Each step fires tentacleLineMoveDelay later than the one before, 0.2 s with
                    // the default, so the eruption travels down the path.
                    TentaclePointData data = new TentaclePointData(summonPoint, tentacleLineMoveDelay * (linePoints.IndexOf(wpos)));
                    checkedList.Add(data);
                }

                latestPos = wpos;
            }

            if (checkedList.Count > 0)
            {
                // Only the second swing leaves a lasting tentacle.
                if (count == 1)
                {
                    List<TentaclePointData> filteredList = new List<TentaclePointData>(checkedList.ToArray());
                    PickRemainTentacle(filteredList, 1);
                }

                tentaclePointDataList.AddRange(checkedList);
            }

            RpcPlayLineSoundEventOnPatternChap2();

            count++;
        }

        yield return new WaitForSeconds(0.5f);

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayLineSoundEventOnPatternChap2()
    {
        Line_SoundEvent.Play();
    }

    /// <summary>
    /// Registers one group of lines: fill keeps every line, and wave splits them by position, so
    /// five lines give A = 0, 2, 4 and B = 1, 3. Call order fixes the group index the patterns use
    /// as direction.
    /// </summary>
    public void SetTentacleLine(Transform[] lines)
    {
        List<Transform> filledLines = new List<Transform>();
        filledLines.AddRange(lines);

        List<Transform> waveLine_A = new List<Transform>(), waveLine_B = new List<Transform>();

        for (int i = 0; i < lines.Length; i++)
        {
            if (i % 2 == 0)
            {
                waveLine_A.Add(lines[i]);
            }
            else
            {
                waveLine_B.Add(lines[i]);
            }
        }
        tentacleWaveLines_A.Add(waveLine_A);
        tentacleWaveLines_B.Add(waveLine_B);
        tentacleFillLines.Add(filledLines);
    }

    public void StartTentacle_Fill(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleFillCoroutine());
    }

    /// <summary>
    /// Four volleys alternating between vertical and horizontal groups. Each volley fills every
    /// other line, starting from the line nearest the target, with evenly spaced tentacles. One of
    /// the first three volleys leaves a lasting tentacle.
    /// </summary>
    IEnumerator TentacleFillCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Fill;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));
        RpcSetAnimationTrigger(0);

        bool isReady = false;
        onPatternReady = () => { isReady = true; };
        while (isReady == false)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);
        RpcSetAnimationTrigger(3);

        selectedAttackFxPrefab = attackFxPrefab;

        bool isStartAttack = false;

        onPatternAttack = () => { isStartAttack = true; };
        while (isStartAttack == false)
        {
            yield return new WaitForEndOfFrame();
        }

        int dir = UnityEngine.Random.Range(0, 2);
        int startLineIndex = UnityEngine.Random.Range(0, 2);
        // Ranges over 0 to 2, so the fourth volley never leaves a lasting tentacle.
        int remainChance = UnityEngine.Random.Range(0, 3);

        int lineCount = 4;
        int count = 0;
        while (count < lineCount)
        {
            // find near Line
            if (count != 0)
            {
                yield return new WaitForSeconds(tentacleFillDelay);
            }
            // Finds the line closest to the target, by x for vertical lines or by y for horizontal
            // ones. Its index parity then picks every other line including it: nearest index 3
            // fills 1, 3, 5 and so on.
            int lastDis = -1;
            for (int i = 0; i < tentacleFillLines[dir].Count; i++)
            {
                if (lastDis == -1)
                {
                    lastDis = i;
                }
                else
                {
                    if (dir == 0)
                    {
                        Vector2 disA = tentacleFillLines[dir][lastDis].position - (Vector3)CurrentLookingPosition;
                        Vector2 disB = tentacleFillLines[dir][i].position - (Vector3)CurrentLookingPosition;
                        if (Mathf.Abs(disA.x) > Mathf.Abs(disB.x))
                        {
                            lastDis = i;
                        }
                    }
                    else
                    {
                        Vector2 disA = tentacleFillLines[dir][lastDis].position - (Vector3)CurrentLookingPosition;
                        Vector2 disB = tentacleFillLines[dir][i].position - (Vector3)CurrentLookingPosition;
                        if (Mathf.Abs(disA.y) > Mathf.Abs(disB.y))
                        {
                            lastDis = i;
                        }
                    }
                }
            }

            startLineIndex = lastDis % 2;

            // Stops quietly if the pattern was cancelled or replaced during the delay.
            if (CurrentAction != Unit_Askard.EAction.Tentacle_Fill)
            {
                yield break;
            }

            List<TentaclePointData> checkedList = new List<TentaclePointData>();

            for (int i = startLineIndex; i < tentacleFillLines[dir].Count; i += 2)
            {
                // lerp part
                float lerpValue;
                Vector3 lerpStartPos, lerpEndPos;
                if (dir == 0)
                {
                    lerpStartPos = tentacleFillLines[dir][i].position + Vector3.up * tentacleAreaTop;
                }
                else
                {
                    lerpStartPos = tentacleFillLines[dir][i].position + Vector3.right * tentacleAreaRight;
                }
                if (dir == 0)
                {
                    lerpEndPos = tentacleFillLines[dir][i].position + Vector3.down * tentacleAreaBottom;
                }
                else
                {
                    lerpEndPos = tentacleFillLines[dir][i].position + Vector3.left * tentacleAreaLeft;
                }

                int max;
                if (dir == 0)
                {
                    max = tentacleCountFillLine;
                }
                else
                {
                    max = tentacleCountFillLine_H;
                }

                // Points sit at cell centres, t = (li + 0.5) / max. For a vertical line with 7
                // points over 7 + 6 = 13 units, they come about 1.86 apart, the first about 0.93
                // below the top end.
                lerpValue = 1f / max;

                for (int li = 0; li < max; li++)
                {
                    Vector3 fowardPos = Vector3.Lerp(lerpStartPos, lerpEndPos, lerpValue * 0.5f + lerpValue * li);
                    if (dir == 0)
                        checkedList.Add(new TentaclePointData(fowardPos + Vector3.right * UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f));
                    else
                        checkedList.Add(new TentaclePointData(fowardPos + Vector3.up * UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f));
                }
            }

            if (count == remainChance)
            {
                List<TentaclePointData> filteredList = new List<TentaclePointData>(checkedList.ToArray());
                PickRemainTentacle(filteredList, 1);
            }

            tentaclePointDataList.AddRange(checkedList);

            RpcPlayFillSoundEvent();

            // exchange
            dir++;
            dir %= 2;
            count++;
        }

        yield return new WaitForSeconds(0.5f);

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayFillSoundEvent()
    {
        fill_SoundEvent.Play();
    }

    #region Wave
    public void StartTentacle_Wave(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(CreateTentacleWave());
    }

    /// <summary>
    /// Wave pattern. Four passes, each sweeping one line at a time across half of a group, 0.25 s
    /// apart. Between passes the A and B halves swap, the sweep direction reverses and the group
    /// direction is kept; passes are 0.75 s apart.
    /// </summary>
    IEnumerator CreateTentacleWave()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Wave;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        RpcSetAnimationTrigger(0);

        bool isReady = false;
        onPatternReady = () => { isReady = true; };
        while (isReady == false)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);

        RpcSetAnimationTrigger(3);

        selectedAttackFxPrefab = attackFxPrefab;
        bool isStartAttack = false;

        onPatternAttack = () => { isStartAttack = true; };
        while (isStartAttack == false)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        int dir = UnityEngine.Random.Range(0, 2);
        int startLineIndex = UnityEngine.Random.Range(0, 2);
        int startWaveDir = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
        int remainChance = UnityEngine.Random.Range(0, 3);
        int lineCount = 4;
        int count = 0;

        while (count < lineCount)
        {
            if (count != 0)
            {
                yield return new WaitForSeconds(0.75f);
            }

            if (CurrentAction != Unit_Askard.EAction.Tentacle_Wave)
            {
                yield break;
            }

            List<Transform> pickedLine;
            if (startLineIndex == 0)
            {
                pickedLine = tentacleWaveLines_A[dir];
            }
            else
            {
                pickedLine = tentacleWaveLines_B[dir];
            }

            // A position within the picked half. The lasting tentacle spawns only on that line,
            // during the pass numbered remainChance.
            int remainCheckLineIndex = UnityEngine.Random.Range(0, pickedLine.Count);

            // Sweep from the first line when the direction is +1, otherwise from the last,
            // stepping by the direction until past either end.
            int a = -1;
            if (startWaveDir == 1)
            {
                a = 0;
            }
            else
            {
                a = pickedLine.Count - 1;
            }
            while (true)
            {
                if (startWaveDir == 1)
                {
                    if (a >= pickedLine.Count)
                    {
                        break;
                    }
                }
                else
                {
                    if (a < 0)
                    {
                        break;
                    }
                }

                // Lerp part
                Vector3 lerpStartPos, lerpEndPos;
                if (dir == 0)
                {
                    lerpStartPos = pickedLine[a].position + Vector3.up * tentacleAreaTop;
                }
                else
                {
                    lerpStartPos = pickedLine[a].position + Vector3.right * tentacleAreaRight;
                }
                if (dir == 0)
                {
                    lerpEndPos = pickedLine[a].position + Vector3.down * tentacleAreaBottom;
                }
                else
                {
                    lerpEndPos = pickedLine[a].position + Vector3.left * tentacleAreaLeft;
                }

                List<TentaclePointData> checkedList = new List<TentaclePointData>();

                int max;
                if (dir == 0)
                {
                    max = tentacleCountWaveLine;
                }
                else
                {
                    max = tentacleCountWaveLine_H;
                }

                float lerpValue = 1f / max;

                for (int li = 0; li < max; li++)
                {
                    Vector3 fowardPos = Vector3.Lerp(lerpStartPos, lerpEndPos, lerpValue * 0.5f + lerpValue * li);
                    if (dir == 0)
                        checkedList.Add(new TentaclePointData(fowardPos + Vector3.right * UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f));
                    else
                        checkedList.Add(new TentaclePointData(fowardPos + Vector3.up * UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f));
                }

                if (count == remainChance && a == remainCheckLineIndex)
                {
                    List<TentaclePointData> filteredList = new List<TentaclePointData>(checkedList.ToArray());
                    PickRemainTentacle(filteredList, 1);
                }

                tentaclePointDataList.AddRange(checkedList);

                RpcPlayWaveSoundEvent();

                yield return new WaitForSeconds(tentacleWaveDelay);
                a += startWaveDir;
            }

            // Next pass uses the other half and sweeps back the other way.
            ++startLineIndex;
            startLineIndex %= 2;
            startWaveDir *= -1;

            count++;
        }

        yield return new WaitForSeconds(1f);

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayWaveSoundEvent()
    {
        wave_SoundEvent.Play();
    }

    #endregion

    #endregion Tentcle

    #region Homing Bullet

    public void StartHomingBullet(Transform target, Vector2 centerPos)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(HomingBulletCoroutine(centerPos));
    }

    /// <summary>
    /// Clears earlier warnings and draws five ellipses at 72° steps, 3 units out with y squashed to
    /// 0.75, matching where the bullets appear. Skipped when CombatManager hides this unit's
    /// warnings.
    /// </summary>
    [ClientRpc]
    void RpcCreateHomingAttackWarning()
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            if (homingWarningInstances.Count > 0)
            {
                for (int i = 0; i < homingWarningInstances.Count; i++)
                {
                    homingWarningInstances[i].Despawn();
                }
                homingWarningInstances.Clear();
            }

            int count = 5;
            for (int i = 0; i < count; i++)
            {
                float angle = 360f / count * i;
                Vector3 targetPosRaw = BratavexUtility.GetVector3FromAngle(angle);
                targetPosRaw.y *= 0.75f;

                Vector3 delta = transform.position + targetPosRaw * 3f;
                homingWarningInstances.Add(AOEWarningFactory.CreateAoe_Ellipse(transform.position, delta + Vector3.down * 0.01f, AOEWarningFactory.HostileWarningColor, 0.5f, homingBulletWarningTime));
            }
        }
    }

    /// <summary>
    /// Faces the target, waits 1 s, starts the range attack (trigger 5) and the warnings, then
    /// spawns the bullets on the attack event. It holds CurrentAction for 2 s more.
    /// </summary>
    IEnumerator HomingBulletCoroutine(Vector2 centerPos)
    {
        CurrentAction = Unit_Askard.EAction.HomingBullet;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        yield return new WaitForSeconds(1f);

        RpcSetAnimationTrigger(5);

        selectedAttackFxPrefab = attackFxPrefab;

        bool isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        RpcCreateHomingAttackWarning();

        while (isStartAttack == false)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        // Hard mode adds three bullets at 120° steps, 1.2 units out, with the homing value fixed
        // at 0.75 instead of the random 1 to 2 used below.
        if (HardPatternActivated)
        {
            for (int i = 0; i < 3; i++)
            {
                Vector3 addPos = BratavexUtility.GetVector3FromAngle(360 / 3 * i);
                addPos.y *= 0.75f;
                Vector3 attackPos = transform.position + addPos * 1.2f;
                RpcOnCreateBulletFx(attackPos);
                Bullet bullet = Bullet.Pool.Spawn(homingBulletPrefab, attackPos + Vector3.down * 0.01f, false, EDamageFromType.DirectAttack, "BasicAttack",
                            RequestStandardDamage() * homingBulletDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.6f, attackPos, attackPos + addPos * 3f);
                bullet.TurnOnHoming(true, null, 0.75f);
                createdHomingBulletList.Add(bullet);
            }
        }

        // Five bullets at 72° steps, 3 units out on a squashed ellipse, spawned 0.05 s apart and
        // each aimed 3 units further outward.
        int bulletCount = 5;
        for (int i = 0; i < bulletCount; i++)
        {
            Vector3 addPos = BratavexUtility.GetVector3FromAngle(360f / bulletCount * i);
            addPos.y *= 0.75f;
            Vector3 attackPos = transform.position + addPos * 3f;
            RpcOnCreateBulletFx(attackPos);
            GameObject spawnPrefab = homingBulletPrefab;
            Bullet bullet = Bullet.Pool.Spawn(spawnPrefab, attackPos + Vector3.down * 0.01f, false, EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage() * homingBulletDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.6f, attackPos, attackPos + addPos * 3f);
            bullet.TurnOnHoming(true, null, UnityEngine.Random.Range(1f, 2f));
            createdHomingBulletList.Add(bullet);

            yield return new WaitForSeconds(0.05f);
        }

        float waitTimer = 0f;

        while (waitTimer < 2f)
        {
            waitTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcOnCreateBulletFx(Vector3 createPos)
    {
        SpriteFx spriteFx = SpriteFx.Pool.Spawn(bulletCreateFxPrefab, createPos);
        spriteFx.SetBodyYPos(0.6f);
    }
    #endregion Homing Bullet

    #region Laser

    public void StartLaser(Transform target)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(LaserCoroutine());
    }

    public void CreateLaserWarning(int idx)
    {
        if (isServer)
        {
            RpcCreateLaserWarning(idx);
        }
    }

    /// <summary>
    /// Each client spawns a warning at its camera observer and files it under the laser point index
    /// for RpcFireLaserWarning.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserWarning(int idx)
    {
        AskardLaserWarning instance = Instantiate(laserWarningPrefab, GameCamera.Instance.Observer.transform.position, Quaternion.identity);
        instance.Initialize(GameCamera.Instance.Observer.transform, idx);

        if (laserWarnings.ContainsKey(idx))
        {
            laserWarnings[idx].Add(instance);
        }
        else
        {
            laserWarnings.Add(idx, new List<AskardLaserWarning>() { instance });
        }
    }

    /// <summary>
    /// Arc warning 2 × laserStartAngle wide, turning at 0.75 × laserMoveSpeedAngle. It is rotated
    /// 90° extra and runs counter-clockwise when moveDir is 1, clockwise otherwise.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserAreaWarning(float startAngle, int moveDir)
    {
        UI_AOEWarning_AskardLaser instance = UIManager.Pool.Spawn<UI_AOEWarning_AskardLaser>(laserReadyFxPoint.position);
        instance.transform.localEulerAngles = new Vector3(0f, 0f, startAngle + (moveDir == 1 ? 90f : 0f));
        instance.SetAngle(laserStartAngle * 2f, laserMoveSpeedAngle * 0.75f);
        instance.SetColor(AOEWarningFactory.HostileWarningColor);
        instance.SetClockwise(!(moveDir == 1));
    }

    public void FireLaserWarning(int idx)
    {
        if (isServer)
        {
            RpcFireLaserWarning(idx);
        }
    }

    /// <summary>
    /// Fires every live warning in the index's group, then empties the group so a later laser at
    /// the same point starts fresh.
    /// </summary>
    [ClientRpc]
    public void RpcFireLaserWarning(int idx)
    {
        if (!laserWarnings.ContainsKey(idx))
        {
            return;
        }

        foreach (AskardLaserWarning instance in laserWarnings[idx])
        {
            if(instance != null)
            {
                instance.Fire();
            }
        }

        laserWarnings[idx].Clear();
    }

    /// <summary>
    /// Laser pattern. Fly to a random laser point through tiles, lock the aim and warn, then sweep
    /// an accelerating beam across an arc. Afterwards fly home and land. The boss is invulnerable
    /// from the end of the outward delay until the end of the return delay.
    /// </summary>
    IEnumerator LaserCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.LaserBullet;

        // move
        List<Transform> point = laserPoints.ToList();
        point.Shuffle();
        // laserPoints must not be empty; its index is the key for the client warnings.
        Transform selectedPoint = point.GetRandom();
        point.Remove(selectedPoint);
        int selectedPointIndex = laserPoints.IndexOf(selectedPoint);

        StartFastMove(selectedPoint.position);

        if(isFlying == false)
        {
            TopdownRigidbody.SetFlyState(true);
        }
        isFlying = true;
        TopdownRigidbody.canMoveThroughTileLayer = true;

        // Invulnerability starts once the start-of-dash pause has passed.
        yield return new WaitForSeconds(movingDelayTimer.time);

        StartInvulnerable();

        while (IsMoving) //기생 이동 완료 대기
        {
            yield return null;
        }

        // Aim is clamped to ±7 by ±4 around centerPoint, and laserTargetLocked freezes the client
        // line warning at this moment.
        laserTargetPoint = CurrentLookingPosition;
        laserTargetPoint.x = Mathf.Clamp(laserTargetPoint.x, centerPoint.x - 7f, centerPoint.x + 7f);
        laserTargetPoint.y = Mathf.Clamp(laserTargetPoint.y, centerPoint.y - 4f, centerPoint.y + 4f);

        Vector3 aiming = laserTargetPoint - transform.position;
        int moveDir = BratavexUtility.GetRandomSign();

        laserTargetLocked = true;

        Vector3 delta = (laserTargetPoint - laserReadyFxPoint.position);
        // The sweep starts laserStartAngle on the side opposite moveDir: with the aim at 90° and
        // moveDir 1, it runs from 60° to 120°.
        float curAngle = BratavexUtility.GetAngle(delta) + laserStartAngle * -moveDir;

        CreateLaserWarning(selectedPointIndex);

        RpcSetDir(Mathf.Sign(aiming.x));
        RpcSetAnimationTrigger(9);

        // laser
        float timer = 0f;
        // 2 s wind-up, then the arc warning, then laserWarningTime (1 s, split 0.9 + 0.1) before
        // the fire animation.
        while (timer <= laserFireWaitTime)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        RpcCreateLaserAreaWarning(curAngle, moveDir);

        yield return new WaitForSeconds(laserWarningTime - 0.1f);

        yield return new WaitForSeconds(0.1f);
        RpcSetAnimationTrigger(10);

        float turnAngleSpeed = 0f;

        Bullet bullet = Bullet.Pool.Spawn(laserBulletPrefab, laserReadyFxPoint.position, false, EDamageFromType.DirectAttack,
                            "BasicAttack", RequestStandardDamage() * laserBulletDamage, 5, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, laserReadyFxPoint.position, laserReadyFxPoint.position + BratavexUtility.GetVector3FromAngle(curAngle));
        curLaser = bullet.GetComponent<BulletMoveModule_Laser>();

        FireLaserWarning(selectedPointIndex);

        // delta is fixed, so the end angle is too. The turn speed grows by laserMoveSpeedAngle
        // each second, so with 200 a 60° sweep takes about 0.77 s (100t² = 60). The loop ends on
        // reaching the end angle or when the laser despawns.
        while (curLaser.Bullet.IsSpawned)
        {
            float angle = BratavexUtility.GetAngle(delta) + laserStartAngle * moveDir;

            curAngle = Mathf.MoveTowardsAngle(curAngle, angle, turnAngleSpeed * Time.deltaTime);
            curLaser.SetLaserAngle(curAngle);

            turnAngleSpeed += laserMoveSpeedAngle * Time.deltaTime;

            if (Mathf.Abs(curAngle - angle) <= Mathf.Epsilon)
            {
                curLaser.Bullet.DestroySelf(false);
                RpcDespawnLaserReadyFx();

                break;
            }

            yield return new WaitForEndOfFrame();
        }

        RpcSetAnimationTrigger(11);

        yield return new WaitForSeconds(1f);

        // Heads back to defaultPosition after 1 s; invulnerability ends once the return pause has
        // passed, and flight ends on arrival.
        StartFastMove(defaultPosition);

        yield return new WaitForSeconds(movingDelayTimer.time);

        StopInvulnerable();

        while (IsMoving) //기생 이동 완료 대기
        {
            yield return null;
        }

        if(isFlying)
        {
            TopdownRigidbody.SetFlyState(false);
        }
        isFlying = false;
        TopdownRigidbody.canMoveThroughTileLayer = false;
        laserTargetLocked = false;

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    /// <summary>
    /// Draws a 2 × 10 line warning from the ready point toward targetPos; Update keeps turning it
    /// until the aim locks.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserWarning(Vector3 targetPos)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector3 start = laserReadyFxPoint.position;
            Vector3 delta = targetPos - start;

            Vector2 areaSize = new Vector2(2f, 10f);

            laserWarningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(start, areaSize, BratavexUtility.GetAngleFromVector(delta.normalized), laserWarningTime - 0.25f, 1f, AOEWarningFactory.HostileWarningColor);
            laserWarningInstance.TurnOffScale();
        }
    }

    public void CreateLaserReadyFx()
    {
        if (isServer)
        {
            RpcCreateLaserFx();
        }
    }

    [ClientRpc]
    public void RpcCreateLaserFx()
    {
        // Kept so RpcDespawnLaserReadyFx, after the sweep, or a cancel can remove it.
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

    #endregion Laser

    #region Stomp

    public void StartStomp(Transform target, Vector3 centerPos)
    {
        if (!isServer)
        {
            return;
        }

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(StompCoroutine(centerPos));
    }

    /// <summary>
    /// Stomp. Hang in the air over the clamped target with gravity off, show ready effects and a
    /// warning for stompWaitTime, then drop at gravity −40. On landing, deal a melee hit, shake the
    /// camera and release a bullet ring.
    /// </summary>
    IEnumerator StompCoroutine(Vector3 centerPos)
    {
        CurrentAction = Unit_Askard.EAction.stompAttack;

        stompPhase = 0;
        RpcSetAnimationTrigger(12);

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        stompPhase = 1;

        RpcOnCreateHoveringFx(transform.position, TopdownActor.CenterYPos);
        isHovering = false;

        Vector3 pos = CurrentLookingPosition;
        // Clamped to ±10.5 by ±5 around the centrePos argument, not centerPoint.
        pos.x = Mathf.Clamp(pos.x, centerPos.x - 10.5f, centerPos.x + 10.5f);
        pos.y = Mathf.Clamp(pos.y, centerPos.y - 5f, centerPos.y + 5f);
        pos.z = stompPosition;

        ReqSetPosition(pos, true);

        TopdownRigidbody.SetGravityVelocityAndScale(0f, 0f);

        // Waits one frame after the teleport before spawning the ready effects.
        yield return null;

        // ready wait
        RpcCreateStompReadyFx();

        // impact
        RpcCreateImpactAttackFx();

        RpcCreateStompAttackWarning(pos, stompWaitTime);

        yield return new WaitForSeconds(stompWaitTime);

        RpcDespawnStompReadyFx();
        TopdownRigidbody.SetGravityVelocityAndScale(-40f, 1f);
        RpcSetAnimationTrigger(13);

        while (TopdownRigidbody.IsGrounded == false)
        {
            yield return null;
        }

        RpcCreateStompFx();
        isHovering = true;

        stompPhase = 2;

        // Resets the height to the ground before spawning the hit at the landing spot.
        TopdownRigidbody.YPosition = 0;
        MeleeCollision.Pool.Spawn(stompCollisionPrefab.gameObject, transform.position, false, EDamageFromType.None,
            null, RequestStandardDamage() * stompDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0f, transform.position, transform.position);
        RpcStompShakeCamera();

        // The ring is offset by half a step plus a random turn: with 8 bullets, 22.5° plus random,
        // then every 45°. Each bullet spawns 1 unit out on an ellipse with y squashed to 0.75.
        float startAngle = 360f / stompBulletCount * 0.5f + UnityEngine.Random.Range(0f, 360f);
        float addAngle = 0f;
        while (addAngle < 360f)
        {
            Vector3 bulletForwardPos = BratavexUtility.GetVector3FromAngle(startAngle + addAngle);
            bulletForwardPos.y *= 0.75f;

            Bullet.Pool.Spawn(stompBulletPrefab, transform.position + bulletForwardPos * 1f, false, EDamageFromType.None,
                null, RequestStandardDamage() * stompDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0.3f, transform.position, transform.position + bulletForwardPos);
            addAngle += 360f / stompBulletCount;
        }

        yield return new WaitForSeconds(1f);

        CurrentAction = Unit_Askard.EAction.None;

        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateStompFx()
    {
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
        SpriteFx.Pool.Spawn(stompFxPrefab, stompFxPoint.position);
    }

    /// <summary>
    /// The warning disappears 0.5 s before the fall begins; with the default 2 s it shows for 1.5
    /// s.
    /// </summary>
    [ClientRpc]
    void RpcCreateStompAttackWarning(Vector3 pos, float time)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            AOEWarningFactory.CreateAoe_Ellipse(pos, pos, AOEWarningFactory.HostileWarningColor, 8f, time - 0.5f);
        }
    }

    [ClientRpc]
    public void RpcCreateStompReadyFx()
    {
        // Placed at the ready point's x and the boss's ground y, raised to the body height from
        // YPos plus the point's local y.
        Vector3 fxPos = new Vector3(stompReadyFxPoint.position.x, transform.position.y + 0.0001f);
        stompReadyFx = SpriteFx.Pool.Spawn(stompReadyFxPrefab, fxPos);
        stompReadyFx.SetBodyYPos(TopdownActor.YPos + stompReadyFxPoint.localPosition.y);

        stompReadyBackFx = SpriteFx.Pool.Spawn(stompReadyBackFxPrefab, fxPos);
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
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.1875f, .2f);
    }

    #endregion Stomp

    #region Pattern : Bloody Rain

    /// <summary>
    /// Restarts if already running, so only the latest warning leads to a bullet.
    /// </summary>
    public void StartBloodyRain(Vector3 pos, float xDir)
    {
        if (bloodyRainCoroutine != null)
        {
            StopCoroutine(bloodyRainCoroutine);
            bloodyRainCoroutine = null;
        }

        bloodyRainCoroutine = StartCoroutine(BloodyRainCoroutine(pos, xDir));
    }

    IEnumerator BloodyRainCoroutine(Vector3 pos, float xDir)
    {
        // The bullet spawns only on the server and never during darkness, 1 s after the warning;
        // the 1 × 13 warning also lasts 1 s.
        RpcCreateBloodyRainWarning(pos);

        yield return new WaitForSeconds(1f);

        if (isServer && CurrentAction != Unit_Askard.EAction.Darkness)
        {
            Bullet.Pool.Spawn(bloodRainBulletPrefab, pos, false, EDamageFromType.None,
                null, RequestStandardDamage() * 4, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0.3f, pos, pos + new Vector3(xDir, 0f, 0f));
        }

        bloodyRainCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateBloodyRainWarning(Vector3 pos)
    {
        AOEWarningFactory.CreateAoe_Rectangle(pos, pos, AOEWarningFactory.HostileWarningColor, new Vector2(1f, 13f), 1f);
    }
    #endregion

    [ClientRpc]
    public void RpcSetSpeechBubbleType(ESpeechBubbleType type)
    {
        speechBubbleType = type;
    }

    [ClientRpc]
    public void RpcSetAnimationTrigger(int idx)
    {
        // Indices 6 to 8, and any index outside 0–5 and 9–13, set no trigger.
        switch (idx)
        {
            case 0: //기본공격 준비
                attackReadyTrigger.SetValue(true);
                break;

            case 1: // 기본공격 반복자세 루프
                attackDoingCycleTrigger.SetValue(true);
                break;

            case 2: // 기본공격 반복자세 마무리 트리거
                attackDoingCycleEndTrigger.SetValue(true);
                break;

            case 3: // 기본공격 실행
                attackDoingTrigger.SetValue(true);
                break;

            case 4: // 세컨드 공격 실행
                attackSecondTrigger.SetValue(true);
                break;

            case 5: //가시 공격
                rangeAttackTrigger.SetValue(true);
                break;

            case 9: //레이저 준비
                laserAttackTrigger.SetValue(true);
                break;

            case 10: //레이저 실행
                laserFireTrigger.SetValue(true);
                break;

            case 11: //레이저 끝남
                laserEndTrigger.SetValue(true);
                break;

            case 12://내려찍기 준비
                stompAttackTrigger.SetValue(true);
                break;

            case 13: //내려찍기 떨어지기
                stompStartTrigger.SetValue(true);
                break;

            default: //기본 상태
                break;
        }
    }

    [ClientRpc]
    public void RpcSetDir(float dir)
    {
        TopdownRigidbody.Direction = dir;
    }

    /// <summary>
    /// Sends an index rather than the prefab. Clients map it back through their own fields, and −1
    /// means no effect.
    /// </summary>
    public void CreateAttackFx()
    {
        if (!isServer)
        {
            return;
        }

        RpcOnCreateAttackFx(GetAttackFxIdx(selectedAttackFxPrefab));
    }

    /// <summary>
    /// The index order must match the switch in RpcOnCreateAttackFx.
    /// </summary>
    public int GetAttackFxIdx(GameObject fxPrefab)
    {
        if(fxPrefab == null)
        {
            return -1;
        }

        if (fxPrefab == attackFxPrefab)
        {
            return 0;
        }
        if (fxPrefab == smallAttackFxPrefab)
        {
            return 1;
        }
        if (fxPrefab == rangeAttackFxPrefab)
        {
            return 2;
        }
        if (fxPrefab == secondAttackFxPrefab)
        {
            return 3;
        }
        if (fxPrefab == attackPointFxPrefab)
        {
            return 4;
        }
        if (fxPrefab == attackPointCycleFxPrefab)
        {
            return 5;
        }
        if (fxPrefab == attackPointDoingFxPrefab)
        {
            return 6;
        }
        return -1;
    }

    [ClientRpc]
    public void RpcOnCreateAttackFx(int idx)
    {
        GameObject prefab = null;
        switch (idx)
        {
            case 0:
                prefab = attackFxPrefab;
                break;

            case 1:
                prefab = smallAttackFxPrefab;
                break;

            case 2:
                prefab = rangeAttackFxPrefab;
                break;

            case 3:
                prefab = secondAttackFxPrefab;
                break;

            case 4:
                prefab = attackPointFxPrefab;
                break;

            case 5:
                prefab = attackPointCycleFxPrefab;
                break;

            case 6:
                prefab = attackPointDoingFxPrefab;
                break;
        }

        if (prefab != null)
        {
            // Parented to the boss, so the effect follows it until RpcRemoveAttackFx or the next
            // pattern step removes it.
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

    public void AttackReadyEndAnimation() //공격 롱 하기전 준비 완료
    {
        if (!isServer)
        {
            return;
        }

        // Invoking then clearing means the first ready event after a wait releases it, and later
        // ones do nothing.
        onPatternReady?.Invoke();
        onPatternReady = null;
    }

    public void AttackAnimation() //그냥 일반 공격
    {
        if (!isServer)
        {
            return;
        }

        onPatternAttack?.Invoke();
        onPatternAttack = null;
    }

    /// <summary>
    /// Clears CurrentAction without touching the running coroutine.
    /// </summary>
    public void EndSimpleBulletAnimation()
    {
        if (!isServer)
        {
            return;
        }

        CurrentAction = Unit_Askard.EAction.None;
    }

    [ClientRpc]
    public void RpcCreateHoveringDust(int index)
    {
        // Mirrored pair: the right-side point faces right and the left-side point faces left,
        // taken from the alternating index.
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_R[index]).Direction = 1;
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_L[index]).Direction = -1;
    }

    [ClientRpc]
    public void RpcCreateSilFx()
    {
        // Silhouette copies the current body sprite and scale, nudged above the boss so it sorts
        // apart.
        SilhouetteFx silhouetteFx = SilhouetteFx.Pool.Spawn(transform.position + Vector3.up * 0.001f);
        silhouetteFx.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale);
    }

    #region CameraEffect
    public void CameraEffect() //공격 할때 카메라
    {
        if (!isServer)
        {
            return;
        }

        RpcOnCameraEffect();
    }

    [ClientRpc]
    public void RpcOnCameraEffect()
    {
        // Runs on every client, the host included, so every player gets the shake and flash.
        if (!isClient)
        {
            return;
        }

        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.one * 0.075f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.25f), 0.25f, EFlashScreenTImeType.SCALED);
    }

    #endregion CameraEffect

    #region FX

    public void CreateHoveringFxAnimation()
    {
        if (!isServer)
        {
            return;
        }

        CreateHoveringFx(transform.position, TopdownActor.CenterYPos);
    }

    public void CreateHoveringFx(Vector3 pos, float yPos)
    {
        if (!isServer)
        {
            return;
        }

        RpcOnCreateHoveringFx(pos, yPos);
    }

    [ClientRpc]
    public void RpcOnCreateHoveringFx(Vector3 pos, float yPos)
    {
        SpriteFx.Pool.Spawn(hoveringFxPrefab, pos).SetBodyYPos(yPos);
    }

    public void CreateImpactAttack()
    {
        if (!isServer)
        {
            return;
        }

        RpcCreateImpactAttackFx();

        // Without a target the attack lands at a random point within 5 units of the boss.
        Vector3 summonPos = transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 5f;
        if (currentTarget)
        {
            summonPos = currentTarget.position;
        }

        impactFireData.CreateAttack(EDamageFromType.DirectAttack, 0f, null, false, this, transform.position, summonPos, 0f, null, null, 1f);
    }

    [ClientRpc]
    public void RpcCreateImpactAttackFx()
    {
        SpriteFx.Pool.Spawn(ImpactFxPrefab, transform.position + Vector3.down * 0.0001f).SetBodyYPos(TopdownActor.CenterYPos);
    }

    #endregion FX

    #region Dead

    /// <summary>
    /// The SyncVar starts the dying animation on clients; hovering, targeting, aim steering and
    /// movement stop on the server.
    /// </summary>
    public void StartDead()
    {
        if (!isServer)
        {
            return;
        }

        isHovering = false;

        isRuningDyingAnimation = true;
        canBeTarget--;
        useSteeringAim = false;
        CanMove = false;
    }

    [ClientRpc]
    public void RpcPlayGlitchEffect(int type)
    {
        GameCamera.Instance.glitch.Play(type);
    }

    public void SkipDramaticDieAnimation()
    {
        if(!isServer)
        {
            return;
        }

        RpcSkipDramaticDieAnimation();
    }

    [ClientRpc]
    public void RpcSkipDramaticDieAnimation()
    {
        // Drives the FSM's ANY to DIE_END edge and hides the shadow on every client.
        skipDramaticDieTrigger.SetValue(true);
        TopdownActor.InactiveShadow();
    }

    #endregion Dead
}
