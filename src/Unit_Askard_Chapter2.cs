/*
 * Runs a two-phase boss on a Mirror networked server. Coroutines started by the Start* methods run
 * each attack pattern on the server, and ClientRpc methods replay the matching visuals, warnings
 * and sounds on every client. Patterns stop at animation handshakes: they store a callback in
 * onPatternReady or onPatternAttack and wait until AttackReadyEndAnimation or AttackAnimation
 * invokes it. RpcSetAnimationTrigger turns small integers into the Trigger fields that the
 * state-machine transitions from SetAnimationTransition and Start read. Tentacle patterns do not
 * spawn anything directly; they queue TentaclePointData entries, and Update counts them down and
 * turns each into a bullet or a standing tentacle. CurrentAction, IsMoving and the fast-move
 * fields are shared by Update, the pattern coroutines and CancelCurrentAction, which resets them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Mirror;

/// <summary>
/// Boss avatar that holds the pattern coroutines, their shared server state and the client-side
/// effects; a UnitAI_Askard_Chapter2 component must sit on the same object.
/// </summary>
[RequireComponent(typeof(UnitAI_Askard_Chapter2))]
public class Unit_Askard_Chapter2 : UnitAvatar, IHardPatternUnit
{
    /// <summary>
    /// Synced flag read by the IDLE transitions; together with currentPhase it decides whether the
    /// body animator enters the phase 1 or the phase 2 idle.
    /// </summary>
    [SyncVar]
    public bool isBattlePhase;
    public bool NetworkisBattlePhase { get => isBattlePhase; set => isBattlePhase = value; }

    /// <summary>
    /// Phase counter, synced to clients. 0 selects the phase 1 animations and values of 1 or more
    /// select phase 2. PhaseUp raises it by one, and the pattern switches read it to choose counts
    /// and spread rates.
    /// </summary>
    [SyncVar]
    public int currentPhase;

    /// <summary>
    /// Second animator that only mirrors the darkness and dying states; its transitions are set up
    /// in Start, separately from the body FSM.
    /// </summary>
    [Header("Askard")]
    public Animator2D_Basic redSpriteAnimator;

    /// <summary>
    /// Spawn position captured in Start; the laser pattern flies back here once the sweep is over.
    /// </summary>
    private Vector3 defaultPosition = Vector3.zero;

    /// <summary>
    /// Synced arena centre that the point-dash and laser patterns use to clamp target positions,
    /// for example to ±11 by ±5.5 around it for tentacle dashes.
    /// </summary>
    [SyncVar]
    public Vector3 centerPoint = Vector3.zero;
    public Vector3 NetworkcenterPoint { get => centerPoint; set => centerPoint = value; }

    /// <summary>
    /// Each Trigger is set on every client by RpcSetAnimationTrigger and read by the FSM criteria
    /// built in SetAnimationTransition.
    /// </summary>
    private Trigger battleStartTrigger = new();
    private Trigger attackReadyTrigger = new();
    private Trigger attackDoingTrigger = new();
    private Trigger rangeAttackTrigger = new();
    private Trigger laserAttackTrigger = new();
    private Trigger laserFireTrigger = new();
    private Trigger laserEndTrigger = new();
    private Trigger stompAttackTrigger = new();
    private Trigger stompStartTrigger = new();
    private Trigger simpleBulletAttackTrigger = new();
    private Trigger attackDoingCycleTrigger = new();
    private Trigger attackDoingCycleEndTrigger = new();
    private Trigger attackSecondTrigger = new();
    private Trigger summonStaffTrigger = new();
    private Trigger phaseUpTrigger = new();
    /// <summary>
    /// Set only by RpcForceChangePhase2Animation; its ANY transition lets the animator jump
    /// straight to PHASE_2_IDLE from whatever state it is in.
    /// </summary>
    private Trigger forceChangePhase2AnimationTrigger = new();

    /// <summary>
    /// Written on the server by the Darkness coroutine and synced, so both animators enter and
    /// leave their darkness state from the same flag.
    /// </summary>
    [SyncVar]
    public bool isRuningDarknessAnimation;

    /// <summary>
    /// Set by StartDead and cleared by DeadLoopEnd; both animators move from DIE_LOOP to DIE_END
    /// once it turns false.
    /// </summary>
    [SyncVar]
    public bool isRuningDyingAnimation;

    /// <summary>
    /// There is one skip trigger per animator because each FSM has its own ANY transition to
    /// PHASE_2_DIE_END.
    /// </summary>
    private Trigger skipDramaticDieTrigger = new();
    private Trigger skipDramaticDie_RedTrigger = new();

    #region Change Phase to 2

    /// <summary>
    /// Handshake callbacks. A pattern coroutine stores a closure that flips a local bool, and the
    /// animation-event methods AttackReadyEndAnimation and AttackAnimation invoke the closure once
    /// and then clear it.
    /// </summary>
    private Action onPatternReady;
    private Action onPatternAttack;
    /// <summary>
    /// Built up with += in StartPhaseUp, so several callers can queue actions; PhaseUpEnd runs them
    /// all and then empties the field.
    /// </summary>
    private Action onPhaseUpEnd;

    [Header("Fx")]
    public GameObject phaseChangeFxPrefab;

    public GameObject ImpactFxPrefab;

    public GameObject hoveringFxPrefab;

    // 2배 간격으로 두개씩 뿌려야댐
    public GameObject hoveringDustFxPrefab;
    /// <summary>
    /// Period of the hovering dust puffs. Update scales its delta by fastMoveHoveringFxTimeMult
    /// while dashing, so with the default 4 a puff comes about every 0.05 s instead of every 0.2 s.
    /// </summary>
    public Timer hoveringDustFxTimer = new(0.2f);
    /// <summary>
    /// Offsets from the boss position. RpcCreateHoveringDust indexes both lists with 0 or 1, so
    /// each list must hold at least two entries.
    /// </summary>
    public List<Vector3> hoveringDustFxPoints_L = new();
    public List<Vector3> hoveringDustFxPoints_R = new();
    /// <summary>
    /// Server flag for the passive dust puffs; it is turned off during darkness, the stomp and
    /// death, and turned back on after them.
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
    /// The attack effect currently parented to the boss on this client; RpcRemoveAttackFx despawns
    /// it.
    /// </summary>
    private SpriteFx curAttackFx;

    #endregion

    // serverside

    private RaycastHit2D[] hits = new RaycastHit2D[5];


    /// <summary>
    /// Dash tuning. Every frame the boss moves a tenth of the remaining distance times this speed,
    /// per second, so the dash slows down as it nears the target.
    /// </summary>
    [Header("Fast Move")]
    public float fastMoveSpeed = 60f;
    /// <summary>
    /// Floor on the dash speed so the last stretch does not crawl; with the defaults, at 0.75 units
    /// away the raw speed would be 0.1*0.75*60 = 4.5.
    /// </summary>
    public float fastMoveMinimumSpeed = 1f;
    public float fastMoveHoveringFxTimeMult = 4f;
    public Timer movingFxTimer = new(0.1f);
    /// <summary>
    /// Wind-up before a dash moves. StartFastMove rewinds it, and ChangeFastMoveInfo with
    /// ignoreDelay sets its Ratio to 1 so the boss moves at once.
    /// </summary>
    public Timer movingDelayTimer = new(0.25f, false, false);
    /// <summary>
    /// Per-dash speed copied from fastMoveSpeed when a dash starts, so ChangeFastMoveInfo can raise
    /// it for one dash without changing the inspector value.
    /// </summary>
    private float curFastMoveSpeed;
    public Material fastMoveMaterial;
    private Vector3 curMovePoint;
    /// <summary>
    /// Called only when a dash reaches its target through EndFastMove; ForceEndFastMove drops it
    /// without calling it.
    /// </summary>
    private Action onEndFastMove;


    public AskardTentacle tentaclePrefab;

    [Header("Tentacle")]
    public List<GameObject> tentacleBulletPrefabs = new();

    public GameObject tentacleWarningFxPrefab;
    /// <summary>
    /// Half-width of the random sideways jitter added to each fill and wave tentacle, across the
    /// line direction.
    /// </summary>
    public float tentacleOffset = .6f;

    public Vector3 tentacleAttackPoint;

    /// <summary>
    /// How far each fill or wave line reaches from its anchor Transform: up and down for vertical
    /// lines (dir 0), right and left for horizontal lines (dir 1).
    /// </summary>
    public float tentacleAreaTop = 7f;
    public float tentacleAreaBottom = 6f;
    public float tentacleAreaLeft = 11f;
    public float tentacleAreaRight = 11f;

    /// <summary>
    /// Points closer than this to the boss are never chosen as standing tentacles in
    /// PickRemainTentacle.
    /// </summary>
    public float noRemainTentacleRadius = 2f;

    /// <summary>
    /// Standing tentacles spawned from entries marked as remain; they are broken by a cancel, by
    /// darkness, or by a glitch tentacle spawning within 2 units.
    /// </summary>
    private List<AskardTentacle> tentacleList = new();

    public AskardGlitchObject_Tentacle tentaclePatternGlitchPrefab;
    public AskardTentacle_Glitch tentacleGlitchPrefab;
    /// <summary>
    /// The single glitch tentacle from TentacleGlitchCoroutine; HasGlitchTentacle reports whether
    /// one exists, and darkness hides and shows it.
    /// </summary>
    private AskardTentacle_Glitch curGlitchTentacle;

    /// <summary>
    /// Clone objects shown during glitch tentacle and glitch homing patterns; they are destroyed
    /// when those patterns end or on a cancel.
    /// </summary>
    private List<AskardGlitchObject_Tentacle> tentacleGlitchs = new();

    // serverside
    private List<TentaclePointData> tentaclePointDataList = new();

    [Header("Tentacle Pattern : Point")]
    public float tentaclePointDistance = 1.5f;
    public float tentaclePointMoveDelay = 0.5f;
    public float tentaclePointAttackDelay = 0.2f;
    /// <summary>
    /// Upper limit of the random angle spread (degrees) that widens along every tentacle arm and
    /// line.
    /// </summary>
    public float tentaclePointRandomAngle = 5f;

    [Header("Tentacle Pattern : Line")]
    public float tentacleLineDelay = 0.2f;
    /// <summary>
    /// Added appear-delay per step along a line, so a line of tentacles grows outward from the boss
    /// 0.2 s at a time.
    /// </summary>
    public float tentacleLineMoveDelay = 0.2f;
    /// <summary>
    /// Step length along a tentacle line's path; up to 20 steps gives a line of at most 30 units
    /// with the default.
    /// </summary>
    public float tentacleLineMoveLength = 1.5f;
    /// <summary>
    /// Base sideways spacing for tentacles on a line; TentacleLineCoroutine multiplies it by 1.35
    /// before use.
    /// </summary>
    public float tentacleLineDistance = 0.75f;
    private Vector3 savedTargetPosition = Vector3.zero;

    [Header("Tentacle Pattern : Fill")]
    public int tentacleCountFillLine = 7;
    public int tentacleCountFillLine_H = 16;
    public float tentacleFillDelay = 1f;
    /// <summary>
    /// Indexed by dir: the first SetTentacleLine call becomes entry 0 (vertical lines) and the
    /// second becomes entry 1 (horizontal lines).
    /// </summary>
    private List<List<Transform>> tentacleFillLines = new();

    [Header("Tentacle Pattern : Wave")]
    public int tentacleCountWaveLine = 7;
    public int tentacleCountWaveLine_H = 16;
    public float tentacleWaveDelay = 0.25f;
    /// <summary>
    /// Even-index and odd-index lines of each SetTentacleLine call, so a wave can sweep every other
    /// line.
    /// </summary>
    private List<List<Transform>> tentacleWaveLines_A = new();
    private List<List<Transform>> tentacleWaveLines_B = new();

    [Header("Homing Bullet")]
    public GameObject homingBulletPrefab;

    public GameObject homingBulletGlitchPrefab;
    public GameObject bulletCreateFxPrefab;
    /// <summary>
    /// How long the homing ellipse warnings stay visible on clients.
    /// </summary>
    public float homingBulletWarningTime = 1f;
    /// <summary>
    /// Client-side warning instances; each new warning burst and OnRpcCancelCurrentAction despawn
    /// them.
    /// </summary>
    List<UI_AOEWarning> homingWarningInstances = new();
    /// <summary>
    /// Homing bullets from the current and earlier patterns, kept so CancelCurrentAction can clear
    /// their explode prefab.
    /// </summary>
    List<Bullet> createdHomingBulletList = new();

    [Header("Laser Bullet")]
    public GameObject laserBulletPrefab;

    public GameObject laserBulletPhase2Prefab;
    public GameObject laserReadyFxPrefab;
    public GameObject laserReadyPhase2FxPrefab;

    public Transform laserReadyFxPoint;
    private SpriteFx laserReadyFx;


    /// <summary>
    /// Laser timing in seconds: lock-on wait before the sweep warning, then the warning length. The
    /// sweep starts laserStartAngle degrees to one side of the target and accelerates by
    /// laserMoveSpeedAngle degrees per second each second.
    /// </summary>
    public float laserFireWaitTime = 2f;
    public float laserWarningTime = 1f;
    public float laserStartAngle = 30f;
    public float laserMoveSpeedAngle = 200f;
    /// <summary>
    /// Candidate hover points for the laser pattern. Their list index identifies the laser warnings
    /// for each point, and a glitch laser uses three distinct entries.
    /// </summary>
    public List<Transform> laserPoints = new();
    /// <summary>
    /// Client-side screen warnings grouped by laser point index, filled by RpcCreateLaserWarning
    /// and fired and emptied by RpcFireLaserWarning.
    /// </summary>
    private Dictionary<int, List<AskardLaserWarning>> laserWarnings = new();
    public AskardLaserWarning laserWarningPrefab;

    public AskardGlitchObject_Laser laserGlitchPrefab;
    List<AskardGlitchObject_Laser> laserGlitchs = new();

    // serverside
    private BulletMoveModule_Laser curLaser;
    /// <summary>
    /// Aim line warning that Update turns toward the looked-at position on every peer until
    /// laserTargetLocked becomes true.
    /// </summary>
    private UI_AOEWarning_MeleeAttackLine laserWarningInstance;

    /// <summary>
    /// Synced so that clients stop turning laserWarningInstance at the same time the server fixes
    /// laserTargetPoint.
    /// </summary>
    [SyncVar]
    public bool laserTargetLocked;

    private Vector3 laserTargetPoint = Vector3.zero;

    [Header("Simple Bullet")]
    public GameObject simpleBulletPrefab;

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
    /// Stomp tuning: hover wait before the drop, hover height written into position z, bullet ring
    /// size, and the extra wait and spread of glitch clones.
    /// </summary>
    public float stompWaitTime = 2f;
    public float stompPosition = 4f;
    public float stompPositionAccelSpeed = 5f;
    public int stompBulletCount = 8;
    public float stompGlitchWaitTime = 0.75f;
    public float stompGlitchDistance = 3f;

    // server
    private int stompPhase;
    public GameObject stompBulletPrefab;

    public AskardGlitchObject_Stomp stompGlitchPrefab;
    List<AskardGlitchObject_Stomp> stompGlitchs = new();

    [Header("Darkness")]
    public FMODUnity.StudioEventEmitter darknessSoundEvent;
    public AskardDarknessLaser darknessLaserPrefab;
    public AskardDarknessLaser darknessLaserPrefab_AllPlayer;
    /// <summary>
    /// Length in seconds of the random laser volley phase of darkness; the gap between volleys
    /// shrinks from 1.25 s to 0.45 s across it.
    /// </summary>
    public float darknessLineBulletTime = 5f;
    public GameObject darknessLineBulletPrefab;
    /// <summary>
    /// Spacing, centre gap and stagger of the final converging laser line in darkness.
    /// </summary>
    public float lastLineDistance = 1.5f;
    public float lastLineCenterArea = 1.5f;
    public float lastLineDelay = .2f;
    public GameObject darknessCenterBulletPrefab;
    public GameObject darknessPlayerLightPrefab;
    private GameObject darknessPlayerLightInstance;
    /// <summary>
    /// True while the player positions are boxed in by darkness. Cancel, server stop and the end of
    /// darkness check it, so the box is released exactly once.
    /// </summary>
    private bool darknessPlayerPrevent;
    /// <summary>
    /// Synced hover point for darkness. The arena box and the camera lock are both derived from it,
    /// on server and clients alike.
    /// </summary>
    [SyncVar]
    public Vector3 darknessTeleportPoint = Vector3.zero;
    public Vector3 NetworkdarknessTeleportPoint { get => darknessTeleportPoint; set => darknessTeleportPoint = value; }

    /// <summary>
    /// Darkness runs in its own coroutine, separate from currentPatternCoroutine, so
    /// CancelCurrentAction stops and unwinds it on its own.
    /// </summary>
    private Coroutine curDarknessCoroutine;
    /// <summary>
    /// Set once darkness has lowered canBeTarget and made the boss invulnerable, so a cancel knows
    /// to undo exactly those changes.
    /// </summary>
    private bool darknessTargetReduced = false;

    private Trigger darknessAnimationTrigger = new();

    /// <summary>
    /// The running tentacle, homing, laser or stomp coroutine; each one sets this back to null when
    /// it finishes normally.
    /// </summary>
    private Coroutine currentPatternCoroutine;

    [Header("Impact")]
    public NewWeaponFireData impactFireData;

    [Header("Pattern : Bloody Rain")]
    public GameObject bloodRainBulletPrefab;
    /// <summary>
    /// At most one pending bloody rain strike; StartBloodyRain stops the previous one before
    /// starting a new one.
    /// </summary>
    private Coroutine bloodyRainCoroutine;


    #region Sounds
    [Header("Sound")] public StudioEventEmitter fill_SoundEvent;
    public StudioEventEmitter wave_SoundEvent;
    public StudioEventEmitter Line_SoundEvent;
    public StudioEventEmitter point_SoundEvent;
    public StudioEventEmitter move_SoundEvent;
    #endregion

    /// <summary>
    /// Mirrors whether SetFlyState(true) is active, so the fly state is only turned off when it was
    /// turned on.
    /// </summary>
    private bool isFlying;

    /// <summary>
    /// Raises the point-arm count from 4 to 6 and adds three inner homing bullets.
    /// </summary>
    public bool HardPatternActivated { get; set; }

    /// <summary>
    /// Server-side pattern marker. Fill and wave coroutines stop when it no longer names their own
    /// pattern, and bloody rain checks it against Darkness.
    /// </summary>
    public Unit_Askard.EAction CurrentAction
    {
        get; private set;
    }

    /// <summary>
    /// True from StartFastMove until the target is reached or the dash is force-ended; Update only
    /// moves the boss while it is set.
    /// </summary>
    public bool IsMoving
    {
        get; private set;
    }

    public bool HasGlitchTentacle
    {
        get { return curGlitchTentacle != null; }
    }

    private Transform currentTarget;

    /// <summary>
    /// Corners of the box that standing tentacles must fall inside, given through
    /// SetTentacleRemainArea.
    /// </summary>
    private Vector2 remainArea_lb;
    private Vector2 remainArea_rt;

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

    /// <summary>
    /// Replaces the laser hover points. Order matters because the index of a point is shared with
    /// clients as the warning id.
    /// </summary>
    public void SetLaserPoints(Transform[] points)
    {
        laserPoints.Clear();
        laserPoints.AddRange(points);
    }

    /// <summary>
    /// Draws the pending tentacle points in the editor so queued spawns can be seen before they
    /// appear.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.black;
        foreach (TentaclePointData pointData in tentaclePointDataList)
        {
            Gizmos.DrawWireSphere(pointData.point, 0.25f);
        }
    }

    /// <summary>
    /// Builds the body animator FSM. Phase 1 and phase 2 each have idle, attack, range, laser, wave
    /// (stomp) and death chains, keyed on the Trigger fields and synced flags, plus ANY transitions
    /// for the forced phase 2 switch and the death skip.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();

        // Lets a death that starts before the battle begins play from the plain idle state.
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));


        #region Phase 1

        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_1_IDLE",
        new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase < 1; }), false));
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase >= 1; }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_2_IDLE",
        new FSMTransitionCriteria(() => { return isBattlePhase && currentPhase >= 1; }), false));
        // ANY transition, so a forced phase change does not wait for the current attack chain to
        // return to idle.
        list.Add(new FSMTransitionMetadata("ANY", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return forceChangePhase2AnimationTrigger.IsTriggered(); }), false));

        // 전투 시작
        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_1_START",
            new FSMTransitionCriteria(() => { return battleStartTrigger.IsTriggered(); }), false));

        // Always-true criteria used through this FSM send finishing states such as START,
        // ATTACK_END or RANGEATTACK back to idle or on to the next state without a trigger.
        list.Add(new FSMTransitionMetadata("PHASE_1_START", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_ATTACK_READY",
            new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_READY", "PHASE_1_ATTACK_DOING",
            new FSMTransitionCriteria(() => { return attackDoingTrigger.IsTriggered(); }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_READY", "PHASE_1_ATTACK_DOING_CYCLE",
            new FSMTransitionCriteria(() => { return attackDoingCycleTrigger.IsTriggered(); }), true));
        // The cycle attack loops until trigger index 2 arrives, which the point pattern sends once
        // per dash.
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING_CYCLE", "PHASE_1_ATTACK_DOING_CYCLE_END",
            new FSMTransitionCriteria(() => { return attackDoingCycleEndTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING", "PHASE_1_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_ATTACK_DOING_CYCLE_END", "PHASE_1_ATTACK_END",
            new FSMTransitionCriteria(() => { return true; }), true));

        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_ATTACK_SECOND",
            new FSMTransitionCriteria(() => { return attackSecondTrigger.IsTriggered(); }), false));
        // An attack end goes back to ready or to the second swing when another trigger is waiting,
        // which lets the line pattern chain swings without returning to idle.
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

        // 기본 원거리 공격
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_RANGEATTACK",
            new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_RANGEATTACK", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // 레이저 샷
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_LASER_BEGIN",
            new FSMTransitionCriteria(() => { return laserAttackTrigger.IsTriggered(); }), false));

        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_BEGIN", "PHASE_1_LASER_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_LOOP", "PHASE_1_LASER_END",
            new FSMTransitionCriteria(() => { return laserEndTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_LASER_END", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // AOE형 파동

        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_WAVE_BEGIN",
            new FSMTransitionCriteria(() => { return stompAttackTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_BEGIN", "PHASE_1_WAVE_FALL",
            new FSMTransitionCriteria(() => { return stompStartTrigger.IsTriggered(); }), false));
        // The fall state leaves only when the rigidbody reports being grounded, which happens
        // after StompCoroutine restores gravity.
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_FALL", "PHASE_1_WAVE_LANDING",
            new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_LANDING", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), false));

        // 심플 불렛
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_SIMPLEBULLET",
            new FSMTransitionCriteria(() => { return simpleBulletAttackTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_SIMPLEBULLET", "PHASE_1_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // 사망
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));


        // 막대 꺼내기 
        list.Add(new FSMTransitionMetadata("PHASE_1_IDLE", "PHASE_1_SUMMONSTAFF",
            new FSMTransitionCriteria(() => { return summonStaffTrigger.IsTriggered(); }), false));
        // The staff idle is a separate resting state; the phase-up below leaves from there and not
        // from PHASE_1_IDLE.
        list.Add(new FSMTransitionMetadata("PHASE_1_SUMMONSTAFF", "PHASE_1_STAFFIDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        // 페이즈 2로
        // PHASE_1_IDLE로 가지않고도 넘어가자
        list.Add(new FSMTransitionMetadata("PHASE_1_STAFFIDLE", "PHASE_1_PHASEUP",
            new FSMTransitionCriteria(() => { return phaseUpTrigger.IsTriggered(); }), false));
        list.Add(new FSMTransitionMetadata("PHASE_1_PHASEUP", "PHASE_2_IDLE",
            new FSMTransitionCriteria(() => { return true; }), true));

        #endregion


        #region Phase 2
        // 기본 공격
        {
            // 공격 전조시작
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_ATTACK_READY",
                new FSMTransitionCriteria(() => { return attackReadyTrigger.IsTriggered(); }), false));
            // 오른손 공격
            list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_READY", "PHASE_2_ATTACK_DOING",
                new FSMTransitionCriteria(() => { return attackDoingTrigger.IsTriggered(); }), true));

            // 오른손 2, 왼손 2 공격
            list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_READY", "PHASE_2_ATTACK_DOING_CYCLE",
                new FSMTransitionCriteria(() => { return attackDoingCycleTrigger.IsTriggered(); }), true));
            list.Add(new FSMTransitionMetadata("PHASE_2_ATTACK_DOING_CYCLE", "PHASE_2_ATTACK_DOING_CYCLE_END",
                new FSMTransitionCriteria(() => { return attackDoingCycleEndTrigger.IsTriggered(); }), false));
            // 공격 끝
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
        }

        // 기본 원거리 공격
        {
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_RANGEATTACK",
                new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_RANGEATTACK", "PHASE_2_IDLE",
                new FSMTransitionCriteria(() => { return true; }), true));
        }

        {
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_DARKNESS",
                new FSMTransitionCriteria(() => { return isRuningDarknessAnimation; }), false));

            // Darkness has no trigger; it stays in the state for as long as the synced flag is
            // set.
            list.Add(new FSMTransitionMetadata("PHASE_2_DARKNESS", "PHASE_2_DARKNESS_END",
                new FSMTransitionCriteria(() => { return !isRuningDarknessAnimation; }), true));
            list.Add(new FSMTransitionMetadata("PHASE_2_DARKNESS_END", "PHASE_2_IDLE",
                new FSMTransitionCriteria(() => { return true; }), true));
        }

        // 레이저 샷
        {
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_LASER_BEGIN",
                new FSMTransitionCriteria(() => { return laserAttackTrigger.IsTriggered(); }), false));

            list.Add(new FSMTransitionMetadata("PHASE_2_LASER_BEGIN", "PHASE_2_LASER_LOOP",
                new FSMTransitionCriteria(() => { return true; }), true));
            list.Add(new FSMTransitionMetadata("PHASE_2_LASER_LOOP", "PHASE_2_LASER_END",
                new FSMTransitionCriteria(() => { return laserEndTrigger.IsTriggered(); }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_LASER_END", "PHASE_2_IDLE",
                new FSMTransitionCriteria(() => { return true; }), true));
        }

        // AOE형 파동
        {
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_WAVE_BEGIN",
            new FSMTransitionCriteria(() => { return stompAttackTrigger.IsTriggered(); }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_WAVE_BEGIN", "PHASE_2_WAVE_FALL",
                new FSMTransitionCriteria(() => { return stompStartTrigger.IsTriggered(); }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_WAVE_FALL", "PHASE_2_WAVE_LANDING",
                new FSMTransitionCriteria(() => { return TopdownRigidbody.IsGrounded; }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_WAVE_LANDING", "PHASE_2_IDLE",
                new FSMTransitionCriteria(() => { return true; }), false));
        }

        // 죽어라
        {
            list.Add(new FSMTransitionMetadata("PHASE_2_IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));
            list.Add(new FSMTransitionMetadata("PHASE_2_DIE", "PHASE_2_DIE_LOOP",
                new FSMTransitionCriteria(() => { return true; }), true));
            list.Add(new FSMTransitionMetadata("PHASE_2_DIE_LOOP", "PHASE_2_DIE_END",
                new FSMTransitionCriteria(() => { return !isRuningDyingAnimation; }), false));
            // Skipping death from any state jumps straight to the end pose.
            list.Add(new FSMTransitionMetadata("ANY", "PHASE_2_DIE_END",
                new FSMTransitionCriteria(() => { return skipDramaticDieTrigger.IsTriggered(); }), false));
        }
        #endregion

        return list;
    }

    /// <summary>
    /// Records the spawn position and gives the red sprite animator its own small FSM that follows
    /// only the darkness and dying flags and its own skip trigger.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        defaultPosition = transform.position;

        Animator2D_Basic animator = redSpriteAnimator;
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();

        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_DARKNESS",
            new FSMTransitionCriteria(() => { return isRuningDarknessAnimation; }), false));

        list.Add(new FSMTransitionMetadata("PHASE_2_DARKNESS", "IDLE",
            new FSMTransitionCriteria(() => { return !isRuningDarknessAnimation; }), true));

        list.Add(new FSMTransitionMetadata("IDLE", "PHASE_2_DIE",
            new FSMTransitionCriteria(() => { return isRuningDyingAnimation; }), false));
        list.Add(new FSMTransitionMetadata("PHASE_2_DIE", "PHASE_2_DIE_LOOP",
            new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("PHASE_2_DIE_LOOP", "PHASE_2_DIE_END",
            new FSMTransitionCriteria(() => { return !isRuningDyingAnimation; }), false));
        list.Add(new FSMTransitionMetadata("ANY", "PHASE_2_DIE_END",
            new FSMTransitionCriteria(() => { return skipDramaticDie_RedTrigger.IsTriggered(); }), false));

        animator.SetTransition(list);
    }

    /// <summary>
    /// Turns the laser aim warning on every peer, then, on the server only, emits hovering dust,
    /// counts down queued tentacle points and drives the dash.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Runs before the server check because the warning instance exists on clients; once
        // laserTargetLocked is set the line stays at its last angle.
        if (laserWarningInstance && !laserTargetLocked)
        {
            Vector3 delta = (Vector3)CurrentLookingPosition - laserReadyFxPoint.position;
            laserWarningInstance.SetAngle(BratavexUtility.GetAngleFromVector(delta.normalized));
        }

        if (!isServer)
            return;

        // Dust alternates between point index 0 and 1, and each call puts one puff on the left and
        // one on the right, so four offsets are used in turn.
        if (isHovering)
        {
            if (hoveringDustFxTimer.Update(Time.deltaTime * (!IsMoving ? 1f : fastMoveHoveringFxTimeMult)))
            {
                RpcCreateHoveringDust(hoveringFxPointIndex);
                ++hoveringFxPointIndex;
                hoveringFxPointIndex %= 2;
            }
        }

        // Each queued point counts down its own delay. When the delay runs out, a warning effect
        // plays and the point becomes either a standing tentacle (if it was picked as remain) or a
        // short-lived bullet using a random tentacle prefab.
        if (tentaclePointDataList.Count > 0)
        {
            for (int i = 0; i < tentaclePointDataList.Count; ++i)
            {
                if (tentaclePointDataList[i].Update(Time.deltaTime))
                {
                    var data = tentaclePointDataList[i];

                    RpcCreateTentacleFx(data.point);

                    if (data.IsRemain)
                    {
                        // Standing tentacles are parented to the boss's parent rather than the
                        // boss, so they stay in place while the boss moves.
                        AskardTentacle tentacle = Instantiate(tentaclePrefab, data.point, Quaternion.identity,
                            transform.parent);
                        NetworkServer.Spawn(tentacle.gameObject);
                        tentacle.ownerAI = GetComponent<UnitAI_BossBasic>();
                        tentacle.SetDamage(RequestStandardDamage() * tentacleMeleeDamage,
                            RequestStandardDamage() * tentacleRangeDamage);
                        tentacleList.Add(tentacle);
                    }
                    else
                    {
                        // The bullet's start and target are both the point itself, which makes it
                        // a burst in place rather than a moving bullet.
                        Bullet.Pool.Spawn(tentacleBulletPrefabs[UnityEngine.Random.Range(0, tentacleBulletPrefabs.Count)], data.point, false,
                                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * tentacleDamage,
                                25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, data.point,
                                data.point)
                            .SetOwner(this);
                    }

                    // Decrementing i after RemoveAt keeps the next entry, which shifts into slot
                    // i, from being skipped.
                    tentaclePointDataList.RemoveAt(i--);
                }
            }
        }

        if (IsMoving)
        {
            // Wind-up phase. The frame the delay finishes plays the move sound and returns, so
            // movement starts on the following frame.
            if (!movingDelayTimer.Check())
            {
                if (movingDelayTimer.Update(Time.deltaTime))
                {
                    RpcPlayMoveSoundEvent();
                    return;
                }
            }
            else
            {
                // delta1 is the full distance left; silhouette trails spawn only while more than
                // 0.5 units remain.
                Vector3 delta1 = curMovePoint - transform.position;

                if (delta1.magnitude > .5f)
                {
                    if (movingFxTimer.Update(Time.deltaTime))
                    {
                        RpcCreateSilFx();
                    }
                }

                // delta2 is a tenth of the remaining offset, so the speed is proportional to
                // distance. For example, at 10 units away with speed 60 the boss moves at
                // 0.1*10*60 = 60 units/s; the speed never drops below fastMoveMinimumSpeed.
                Vector3 delta2 = Vector3.Lerp(transform.position, curMovePoint, 0.1f) - transform.position;

                TopdownRigidbody.RequestMove(delta2.normalized * Mathf.Clamp(delta2.magnitude * curFastMoveSpeed, fastMoveMinimumSpeed, float.MaxValue) *
                                             Time.deltaTime);

                // The dash counts as arrived within 0.75 units. EndFastMove then runs its
                // callback, so the last approach is not taken step by step.
                if (delta1.magnitude <= .75f)
                {
                    EndFastMove();
                }
            }
        }
    }

    /// <summary>
    /// Breaks and forgets the glitch tentacle so that HasGlitchTentacle becomes false.
    /// </summary>
    public void DestroyGlitchTentacle()
    {
        if (curGlitchTentacle)
        {
            curGlitchTentacle.BreakForce();
            curGlitchTentacle = null;
        }
    }

    /// <summary>
    /// Server-side hard stop of any pattern. It releases the player boxes, landing and flying
    /// state, and every clone and tentacle, stops the pattern coroutines, and undoes the darkness
    /// state if darkness had already lowered targetability. It then clears the handshakes so a late
    /// animation event cannot restart a cancelled pattern.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Player position boxes are released here because the darkness coroutine that would
        // normally release them is about to be stopped.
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

        // Fly state is only reset when the laser pattern had set it, and tile pass-through is
        // always turned off.
        if (isFlying)
        {
            TopdownRigidbody.SetFlyState(false);
        }

        isFlying = false;
        TopdownRigidbody.canMoveThroughTileLayer = false;

        foreach (AskardGlitchObject_Stomp glitch in stompGlitchs)
        {
            if (glitch != null)
                glitch.Destroy();
        }

        stompGlitchs.Clear();

        foreach (AskardGlitchObject_Laser glitch in laserGlitchs)
        {
            if (glitch != null)
                glitch.Destroy();
        }

        laserGlitchs.Clear();

        foreach (AskardGlitchObject_Tentacle glitch in tentacleGlitchs)
        {
            glitch.Destroy();
        }

        tentacleGlitchs.Clear();

        laserTargetLocked = false;

        // ForceEndFastMove is used so that the dash callback of the cancelled pattern is dropped
        // instead of run.
        if (IsMoving)
        {
            ForceEndFastMove();
        }

        // Pending tentacle points are discarded before they spawn; tentacles already standing are
        // broken just below.
        tentaclePointDataList.Clear();

        foreach (AskardTentacle tentacle in tentacleList)
        {
            if (tentacle != null)
                tentacle.BreakForce();
        }

        tentacleList.Clear();

        if (curLaser && curLaser.Bullet.IsSpawned)
        {
            curLaser.Bullet.DestroySelf(true);
        }

        curLaser = null;

        // Each still-spawned homing bullet has its explode module's bulletPrefab set to null
        // before DespawnAllBullet runs, so the order of these two steps matters.
        foreach (Bullet bullet in createdHomingBulletList)
        {
            if (bullet != null && bullet.IsSpawned)
            {
                BulletDestroyModule_Explode explode = bullet.DestroyModule as BulletDestroyModule_Explode;

                if (explode != null)
                {
                    explode.bulletPrefab = null;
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

        // Only when darkness had reached the canBeTarget decrement (darknessTargetReduced) does
        // the cancel undo it. It restores targetability, shadow, hovering and the client lighting,
        // which keeps canBeTarget balanced at one decrement and one increment.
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

        // Phase 1 means the boss is hovering with gravity off; gravity scale is set back to 1 so
        // the boss does not stay floating.
        if (stompPhase == 1)
        {
            stompPhase = 0;
            TopdownRigidbody.SetGravityVelocityAndScale(0f, 1f);
            isHovering = true;
        }

        // Clearing the selected effect makes a late CreateAttackFx send index -1, and the clients
        // then spawn nothing.
        selectedAttackFxPrefab = null;

        onPatternReady = null;
        onPatternAttack = null;

        CurrentAction = Unit_Askard.EAction.None;
        RpcRemoveAttackFx();
    }

    /// <summary>
    /// Client side of a cancel: clears every pending attack trigger so the FSM will not play a
    /// stale attack, and despawns warnings and ready effects held by this client.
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
        simpleBulletAttackTrigger.SetValue(false);
        attackDoingCycleTrigger.SetValue(false);
        attackDoingCycleEndTrigger.SetValue(false);
        attackSecondTrigger.SetValue(false);

        if (homingWarningInstances.Count > 0)
        {
            for (int i = 0; i < homingWarningInstances.Count; ++i)
            {
                homingWarningInstances[i].Despawn();
            }

            homingWarningInstances.Clear();
        }

        // The lists are emptied but their keys kept, so a later RpcCreateLaserWarning adds to the
        // existing list.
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
    /// Starts a server-side dash that Update carries out. A second call while a dash is running is
    /// ignored, keeping the first target and callback.
    /// </summary>
    public void StartFastMove(Vector3 movePos, Action endAction = null)
    {
        if (IsMoving)
            return;

        if (!isServer)
            return;

        IsMoving = true;
        curMovePoint = movePos;
        // Rewinding the wind-up timer makes every dash wait movingDelayTimer before moving, unless
        // ChangeFastMoveInfo skips the wait.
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
    /// Changes only the running dash. It does nothing when no dash is active, so it must be called
    /// after StartFastMove.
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
    /// Normal arrival: clears IsMoving before calling the callback, so the callback may start a new
    /// dash.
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
    /// Abort without the callback; pattern timeouts and cancels use it.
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

    /// <summary>
    /// Server entry for the darkness pattern. phaseStartMode skips the dash to the teleport point
    /// and uses a longer animation wait.
    /// </summary>
    public void StartDarkness(Transform target, bool phaseStartMode = false)
    {
        if (!isServer)
            return;

        currentTarget = target;
        curDarknessCoroutine = StartCoroutine(Darkness(phaseStartMode));
    }

    /// <summary>
    /// Client side of darkness start: plays sound, locks the camera 2 units below the teleport
    /// point, darkens light and ambient, and attaches a light to this client's player, replacing
    /// any earlier one.
    /// </summary>
    [ClientRpc]
    public void RpcStartDarkness()
    {
        darknessAnimationTrigger.SetValue(true);

        if (darknessSoundEvent)
        {
            darknessSoundEvent.Play();
        }

        GameCamera.Instance.targetTracker.LockPosition(darknessTeleportPoint + Vector3.down * 2f);

        GameCamera.Instance.sunAndMoon.dayCycle.SetCustomLightColor(new Color(.12f, .05f, .05f, 1f), false, .75f);
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1, 1, 1, 0.25f));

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
    /// Undoes RpcStartDarkness on a client: removes the player light and restores camera lock,
    /// light colour and ambient.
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
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1, 1, 1, 1));
    }

    [ClientRpc]
    public void RpcSetShadow(bool value)
    {
        TopdownActor.SetActiveShadow(value);
    }

    /// <summary>
    /// If the server stops mid-darkness, the player position boxes are released here, since the
    /// coroutine will not reach its own release step.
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
    /// Client teardown of darkness visuals, run even when darkness was not active.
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
        GameCamera.Instance.SetCameraAmbientLightColor(new Color(1, 1, 1, 1));
    }

    /// <summary>
    /// Darkness sequence. The boss dashes to the teleport point (at most 0.75 s), becomes
    /// untargetable and invulnerable, and boxes players into a 20 by 11.25 area around it. It
    /// clears tentacles and bullets, fires timed laser volleys at each player, then a converging
    /// laser line and a centre bullet, and finally restores everything after about 5 s.
    /// </summary>
    private IEnumerator Darkness(bool phaseStartMode = false)
    {
        CurrentAction = Unit_Askard.EAction.Darkness;

        // Any pending bloody rain strike is stopped so it cannot hit during darkness.
        if (bloodyRainCoroutine != null)
        {
            StopCoroutine(bloodyRainCoroutine);
            bloodyRainCoroutine = null;
        }

        if (curGlitchTentacle)
        {
            curGlitchTentacle.Hide();
        }

        // The dash target is the synced teleport point; a dash that has not arrived after 0.75 s
        // is force-ended where it is.
        if (!phaseStartMode)
        {
            StartFastMove(darknessTeleportPoint);
            float timer = 0f;
            while (IsMoving)
            {
                timer += Time.deltaTime;

                if (timer > .75f)
                {
                    ForceEndFastMove();
                    break;
                }

                yield return null;
            }
        }

        // This is paired with canBeTarget++ at the end; a cancel mid-sequence restores it instead.
        canBeTarget--;
        // From here on, CancelCurrentAction knows it has to restore targetability and the other
        // darkness changes.
        darknessTargetReduced = true;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        // Box edges relative to the teleport point: 3.625 above, 7.625 below, 10 to each side,
        // giving a 20 by 11.25 area that is used both to box the players and to clamp laser
        // spawns.
        float top = darknessTeleportPoint.y + 3.625f;
        float bottom = darknessTeleportPoint.y - 7.625f;
        float right = darknessTeleportPoint.x + 10f;
        float left = darknessTeleportPoint.x - 10f;

        // The guard makes sure the players are boxed only once, even if darkness starts again
        // before the previous box was released.
        if (!darknessPlayerPrevent)
        {
            darknessPlayerPrevent = true;

            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner && spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer)
                {
                    spawner.PlayerAvatar.TopdownRigidbody.preventPositionServer.PreventPositionServerAuthority(
                        new Vector3(left, bottom), new Vector3(right, top));
                }
            }
        }

        StartInvulnerable();
        RpcStartDarkness();

        // Tentacles and bullets are cleared only after the camera wait, so they stay visible while
        // the view moves to the boss.
        yield return new WaitForSeconds(0.5f); // wait for camera focusing

        foreach (AskardTentacle tentacle in tentacleList)
        {
            if (tentacle != null)
                tentacle.BreakForce();
        }

        tentacleList.Clear();

        DespawnAllBullet();

        // Setting this synced flag is what moves both animators into darkness; hover dust and
        // shadow are turned off at the same time.
        isRuningDarknessAnimation = true;
        isHovering = false;

        RpcSetShadow(false);

        // wait animation
        if (!phaseStartMode)
        {
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            yield return new WaitForSeconds(3f);
        }

        int patternCount = 0;

        // A single pass: patternCount reaches 1 at the end of the loop body.
        while (patternCount < 1)
        {
            {
                float timer = 0f;

                while (timer < darknessLineBulletTime)
                {
                    // One random side is picked per volley and shared by all players, so every
                    // laser in a volley comes from the same edge.
                    int side = UnityEngine.Random.Range(0, 4);

                    foreach (var spawner in PlayerSpawner.MultiplayerList)
                    {
                        if (spawner)
                        {
                            // Each player gets a laser aimed near them, up to 1 unit off, clamped
                            // inside the box and then pushed onto the chosen edge along one axis.
                            Vector3 pos = spawner.transform.position +
                                          (Vector3)UnityEngine.Random.insideUnitCircle *
                                          UnityEngine.Random.Range(0f, 1f);
                            pos.x = Mathf.Clamp(pos.x, left, right);
                            pos.y = Mathf.Clamp(pos.y, bottom, top);

                            Vector3 bulletPos = pos;
                            float angle = 0f;

                            switch (side)
                            {
                                case 0: // b
                                    bulletPos.y = bottom;
                                    angle = 0f;
                                    break;
                                case 1: // l
                                    bulletPos.x = left;
                                    angle = -90f;
                                    break;
                                case 2: // t
                                    bulletPos.y = top;
                                    angle = 180f;
                                    break;
                                case 3: // r
                                    bulletPos.x = right;
                                    angle = 90f;
                                    break;
                            }

                            var bullet = Instantiate(darknessLaserPrefab, bulletPos, Quaternion.identity);
                            bullet.Initialize(this, darknessLaserDamage, angle, .4f);
                            // Spawned with the player's spawner object as the second argument, so
                            // each per-player laser is tied to that player.
                            NetworkServer.Spawn(bullet.gameObject, spawner.gameObject);
                        }
                    }

                    float ratio = timer / darknessLineBulletTime;

                    // The gap shortens linearly from 1.25 s to 0.45 s over the first 85% of the
                    // phase and then holds. With darknessLineBulletTime 5 the volleys come at
                    // about 0, 1.25, 2.27, 3.09, 3.76, 4.30 and 4.75 s, seven in all.
                    float delay = Mathf.Lerp(1.25f, .45f, Mathf.Clamp(ratio / .85f, 0f, 1f));

                    timer += delay;

                    yield return new WaitForSeconds(delay);
                }

                yield return new WaitForSeconds(1f);
            }


            // 마지막 총알 시퀀스
            int lastDir = UnityEngine.Random.Range(0, 4);

            // Centre of the final line on one random edge; the left and right lines sit 2 units
            // below the teleport point's height.
            Vector3 lineCenterPos = Vector3.zero;

            switch (lastDir)
            {
                case 0: // b
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, bottom);
                    break;
                case 1: // l
                    lineCenterPos = new Vector3(left, darknessTeleportPoint.y - 2f);
                    break;
                case 2: // t
                    lineCenterPos = new Vector3(darknessTeleportPoint.x, top);
                    break;
                case 3: // r
                    lineCenterPos = new Vector3(right, darknessTeleportPoint.y - 2f);
                    break;
            }

            int lastBulletCount = 4;

            // Pairs are spawned from the outside in, one on each side of the centre. With the
            // defaults, pair offsets are ±6, ±4.5, ±3 and ±1.5.
            for (int i = lastBulletCount - 1; i >= 0; --i)
            {
                for (int j = 1; j >= -1; j -= 2)
                {
                    Vector3 dir = Vector3.zero;
                    float angle = 0f;

                    switch (lastDir)
                    {
                        case 0: // b
                            dir = Vector3.right;
                            angle = 0f;
                            break;
                        case 2: // t
                            dir = Vector3.right;
                            angle = 180f;
                            break;
                        case 1: // l
                            dir = Vector3.up;
                            angle = -90f;
                            break;
                        case 3: // r
                            dir = Vector3.up;
                            angle = 90f;
                            break;
                    }

                    // The offset is i*lastLineDistance plus lastLineCenterArea, mirrored by j =
                    // ±1, which leaves a clear gap of 2*lastLineCenterArea around the centre.
                    Vector3 pos = lineCenterPos + (dir * i * lastLineDistance + dir * lastLineCenterArea) * j;

                    var bullet = Instantiate(darknessLaserPrefab_AllPlayer, pos, Quaternion.identity);
                    // Pair i is spawned (3 - i)*lastLineDelay after the first and given
                    // lastLineDelay*i + 1, so spawn time plus that value is 1 + 3*lastLineDelay
                    // for every pair.
                    bullet.Initialize(this, darknessLaserDamage, angle, lastLineDelay * i + 1f);
                    NetworkServer.Spawn(bullet.gameObject);
                }

                yield return new WaitForSeconds(lastLineDelay);
            }

            yield return new WaitForSeconds(.5f);

            // The centre bullet starts one unit beyond the chosen edge and is aimed 5 units along
            // the angle -90*lastDir.
            switch (lastDir)
            {
                case 0: // b
                    lineCenterPos += Vector3.down;
                    break;
                case 1: // l
                    lineCenterPos += Vector3.left;
                    break;
                case 2: // top
                    lineCenterPos += Vector3.up;
                    break;
                case 3: // r
                    lineCenterPos += Vector3.right;
                    break;
            }

            Bullet.Pool.Spawn(darknessCenterBulletPrefab, lineCenterPos, false,
                    EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * darknessCenterBulletDamage, 75, 8.5f, this,
                    GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, lineCenterPos,
                    lineCenterPos + BratavexUtility.GetVector3FromAngle(-90f * lastDir) * 5f);

            ++patternCount;
        }

        // The boss snaps back exactly onto the teleport point before the wind-down.
        ReqSetPosition(darknessTeleportPoint, true);

        yield return new WaitForSeconds(3f);

        RpcOnEndDarkness();

        // Players are released 3 s after the last attack, and the boss stays invulnerable for
        // another 2 s after that.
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

        // Balances the canBeTarget decrement above; darknessTargetReduced was cleared just before,
        // so a later cancel will not increment it a second time.
        canBeTarget++;

        RpcSetShadow(true);

        if (curGlitchTentacle)
        {
            curGlitchTentacle.Show();
        }

        isRuningDarknessAnimation = false;
        isHovering = true;

        CurrentAction = Unit_Askard.EAction.None;
    }

    /// <summary>
    /// Sets the box used by PickRemainTentacle; until it is set both corners are zero, so every
    /// candidate point is filtered out.
    /// </summary>
    public void SetTentacleRemainArea(Vector2 lb, Vector2 rt)
    {
        remainArea_lb = lb;
        remainArea_rt = rt;
    }

    /// <summary>
    /// Filters the candidate points in place, then marks up to remainCount random survivors as
    /// remain. Callers pass a copy of their spawn list, so removals here leave the spawn list
    /// whole, while SetRemain still changes the shared TentaclePointData objects that will spawn.
    /// </summary>
    private void PickRemainTentacle(List<TentaclePointData> tentacleList, int remainCount)
    {
        for (int i = 0; i < tentacleList.Count;)
        {
            var point = tentacleList[i];

            // Points outside remainArea are dropped first; the index only advances when the
            // current point is kept.
            if (remainArea_lb.x > point.point.x || remainArea_lb.y > point.point.y ||
                remainArea_rt.x < point.point.x || remainArea_rt.y < point.point.y)
            {
                tentacleList.RemoveAt(i);
            }
            else
            {
                bool isValid = true;
                // The distance is measured from where the boss stands at the moment of the call.
                Vector2 delta2 = point.point - transform.position;
                if (delta2.magnitude < noRemainTentacleRadius)
                {
                    tentacleList.RemoveAt(i);
                    isValid = false;
                }

                // A standing tentacle within 2 units of the glitch tentacle is not allowed.
                if (isValid && HasGlitchTentacle)
                {
                    if (((Vector2)(curGlitchTentacle.transform.position - point.point)).magnitude < 2f)
                    {
                        tentacleList.RemoveAt(i);
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    ++i;
                }
            }
        }

        // Stops early when fewer points survived than requested, so remainCount is an upper limit.
        for (int i = 0; i < remainCount && tentacleList.Count > 0; ++i)
        {
            var point = tentacleList.GetRandom();
            point.SetRemain();
            tentacleList.Remove(point);
        }
    }

    [ClientRpc]
    public void RpcCreateTentacleFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(tentacleWarningFxPrefab, pos);
    }

    /// <summary>
    /// Server entry for the dash-and-burst tentacle pattern.
    /// </summary>
    public void StartTentacle_Point(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentaclePointCoroutine());
    }

    /// <summary>
    /// Three rounds. Each round waits for the ready animation, shows the attack effect (0.5 s on
    /// the first round, 0.25 s later), dashes at 150 speed with no wind-up to the clamped target
    /// for at most 1 s, waits for the attack event and then bursts tentacle arms around the boss.
    /// Only the second round leaves a standing tentacle.
    /// </summary>
    public IEnumerator TentaclePointCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Point;

        // Every phase currently gives three rounds.
        int attackCount = currentPhase switch
        {
            0 => 3,
            1 => 3,
            _ => 3,
        };

        int count = 0;

        while (count < attackCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(tentaclePointMoveDelay);

            Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(delta.x));

            RpcSetAnimationTrigger(0); // ready

            // The coroutine cannot go on until the animation event AttackReadyEndAnimation invokes
            // this closure on the server.
            bool isReady = false;
            onPatternReady = () => { isReady = true; };

            while (!isReady)
            {
                yield return null;
            }

            RpcSetAnimationTrigger(1); // attacking

            if (count == 0)
            {
                selectedAttackFxPrefab = attackPointFxPrefab;
                yield return new WaitForSeconds(.5f);
            }
            else
            {
                selectedAttackFxPrefab = attackPointCycleFxPrefab;
                yield return new WaitForSeconds(.25f);
            }

            // The target is clamped to 11 by 5.5 around centerPoint so the dash stays inside the
            // arena.
            Vector2 pos = CurrentLookingPosition;
            pos.x = Mathf.Clamp(pos.x, centerPoint.x - 11f, centerPoint.x + 11f);
            pos.y = Mathf.Clamp(pos.y, centerPoint.y - 5.5f, centerPoint.y + 5.5f);

            StartFastMove(pos);

            // Must come after StartFastMove because ChangeFastMoveInfo does nothing without an
            // active dash.
            ChangeFastMoveInfo(150f, true);

            float moveTime = 0f;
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

            RpcSetAnimationTrigger(2); // attack

            bool isStartAttack = false;
            // The attack callback also swaps the charge effect for the doing effect, but only when
            // that prefab is assigned.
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

            // count == 1 is the second round, which asks for one standing tentacle.
            CreateTentacle_Point(count == 1 ? 1 : 0);

            RpcPlayPointSoundEvent();

            ++count;
        }

        yield return new WaitForSeconds(1f);

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    /// <summary>
    /// Spawns the attack-doing effect just below the boss and faces it the same way as the boss.
    /// </summary>
    [ClientRpc]
    public void RpcCreateAttackPointDoingFx()
    {
        SpriteFx.Pool.Spawn(attackPointDoingFxPrefab, transform.position + Vector3.down * 0.0001f)
            .Direction = TopdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcPlayPointSoundEvent()
    {
        point_SoundEvent.Play();
    }

    /// <summary>
    /// Queues tentacle arms that radiate from the boss: 4 arms 90° apart, or 6 arms 60° apart in
    /// hard mode. The first arm points at currentTarget, or at 0° or 45° when there is none. Each
    /// arm has up to 8 points (phase 0) or 15 points and stops at the first tile.
    /// </summary>
    public void CreateTentacle_Point(int remainCount)
    {
        int invertedDir = UnityEngine.Random.Range(0, 2);

        int fillCount = currentPhase switch
        {
            0 => 8,
            1 => 15,
            _ => 15,
        };

        List<Vector3> fillPoints = new();
        List<TentaclePointData> spawnPoints = new();
        Dictionary<int, Vector3> latestPoints = new();
        Dictionary<int, bool> isClamped = new();

        // fillPoints only ever holds the boss position, so the loop below runs once with this
        // origin.
        fillPoints.Add(transform.position);

        float angle = 45f * invertedDir;

        if (currentTarget != null)
        {
            angle = BratavexUtility.GetAngle(currentTarget.position - transform.position);
        }

        int mult = 4;
        float angleMult = 90f;

        if (HardPatternActivated)
        {
            mult = 6;
            angleMult = 60f;
        }

        foreach (var point in fillPoints)
        {
            for (int i = 0; i < mult; ++i)
            {
                if (!isClamped.ContainsKey(i))
                {
                    isClamped.Add(i, false);
                }

                if (!latestPoints.ContainsKey(i))
                {
                    latestPoints.Add(i, point);
                }

                float plusAngle = 0f;
                // The arm's base angle; a random wobble up to ±plusAngle is added to each step,
                // and this wobble grows along the arm.
                float totalAngle = i * angleMult;

                for (int j = 0; j < fillCount; ++j)
                {
                    // Once an arm hits a tile, its remaining steps are skipped, so arms end at
                    // walls.
                    if (isClamped[i])
                        break;

                    Vector3 dir = BratavexUtility.GetVector3FromAngle(angle + totalAngle + UnityEngine.Random.Range(-plusAngle, plusAngle));
                    Vector3 pos = latestPoints[i] + dir * tentaclePointDistance;

                    // The first point is pulled back half a step, so it sits at
                    // tentaclePointDistance/2 from the boss; later points are a full step apart.
                    if (j == 0)
                    {
                        pos -= dir * (tentaclePointDistance * 0.5f);
                    }

                    bool isValid = true;

                    int hitCount;
                    int hitIndex;
                    // A 0.1 radius cast with zero direction only tests overlap at the point; hits
                    // fill the shared buffer of 5.
                    for (hitCount =
                            Physics2D.CircleCastNonAlloc(pos, 0.1f, Vector2.zero, hits, Mathf.Infinity,
                                CombatManager.TileLayerMask),
                         hitIndex = 0; hitIndex < hitCount; ++hitIndex)
                    {
                        if (CombatManager.Instance.IsTile(hits[hitIndex].transform.gameObject))
                        {
                            isValid = false;
                            isClamped[i] = true;
                            break;
                        }
                    }

                    // The wobble grows by a tenth (phase 0) or a fifth of the limit per step. With
                    // the default 5°, phase 0 gains 0.5° per step and reaches the 5° cap on step
                    // 10.
                    plusAngle += currentPhase switch
                    {
                        0 => tentaclePointRandomAngle / 10f,
                        1 => tentaclePointRandomAngle / 5f,
                        _ => tentaclePointRandomAngle / 5f,
                    };

                    if (plusAngle >= this.tentaclePointRandomAngle)
                    {
                        plusAngle = this.tentaclePointRandomAngle;
                    }

                    if (isValid)
                    {
                        // Delay j*0.05 makes each arm appear outward one point every 0.05 s.
                        var newData = new TentaclePointData(pos, (j * 0.05f));
                        spawnPoints.Add(newData);
                        latestPoints[i] = pos;
                    }
                }
            }
        }

        if (remainCount > 0)
        {
            // A copy is given to PickRemainTentacle so its removals do not drop points from
            // spawnPoints.
            List<TentaclePointData> spawnPoints2 = new List<TentaclePointData>(spawnPoints.ToArray());
            PickRemainTentacle(spawnPoints2, remainCount);
        }

        tentaclePointDataList.AddRange(spawnPoints);
    }

    /// <summary>
    /// Server entry for the line pattern.
    /// </summary>
    public void StartTentacle_Line(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleLineCoroutine());
    }

    /// <summary>
    /// Three swings. Even swings wait for the ready animation and use the main attack, odd swings
    /// go straight to the second swing. Each swing traces a wobbling path of up to 20 steps toward
    /// the target, stopping at a tile, and queues tentacles beside the path (and on it in phase 2)
    /// that appear step by step. The second swing leaves one standing tentacle.
    /// </summary>
    public IEnumerator TentacleLineCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Line;

        int lineCount = currentPhase switch
        {
            0 => 3,
            1 => 3,
            _ => 3,
        };

        int count = 0;

        while (count < lineCount)
        {
            if (count != 0)
                yield return new WaitForSeconds(tentacleLineDelay);

            Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(delta.x));

            // Only even swings play the ready stage, so swings 0 and 2 take longer than swing 1.
            if (count % 2 == 0)
            {
                RpcSetAnimationTrigger(0); // ready

                bool isReady = false;
                onPatternReady = () => { isReady = true; };

                while (!isReady)
                {
                    yield return null;
                }

                RpcSetAnimationTrigger(3); // attacking

                selectedAttackFxPrefab = attackFxPrefab;
            }
            else
            {
                RpcSetAnimationTrigger(4); // attacking

                selectedAttackFxPrefab = secondAttackFxPrefab;
            }

            bool isStartAttack = false;
            onPatternAttack = () => { isStartAttack = true; };

            while (!isStartAttack)
            {
                yield return null;
            }

            Vector3 point = transform.position;

            // The path aims from the boss position taken after the attack event, toward the
            // looked-at position.
            float angle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)point).normalized);
            List<Vector3> lineList = new List<Vector3>();

            float plusAngle = 0f;

            for (int i = 0; i < 20; ++i)
            {
                bool isClamped = false;

                // Each step moves tentacleLineMoveLength along the base angle plus a random
                // wobble; the wobble grows by a fifteenth (phase 0) or a tenth of the limit per
                // step.
                point += BratavexUtility.GetVector3FromAngle(angle + UnityEngine.Random.Range(-plusAngle, plusAngle)) * tentacleLineMoveLength;

                int hitCount;
                int hitIndex;
                for (hitCount =
                        Physics2D.CircleCastNonAlloc(point, 0.1f, Vector2.zero, hits, Mathf.Infinity,
                            CombatManager.TileLayerMask),
                     hitIndex = 0; hitIndex < hitCount; ++hitIndex)
                {
                    if (CombatManager.Instance.IsTile(hits[hitIndex].transform.gameObject))
                    {
                        isClamped = true;
                        break;
                    }
                }

                plusAngle += currentPhase switch
                {
                    0 => tentaclePointRandomAngle / 15f,
                    1 => tentaclePointRandomAngle / 10f,
                    _ => tentaclePointRandomAngle / 10f,
                };

                if (plusAngle >= this.tentaclePointRandomAngle)
                {
                    plusAngle = this.tentaclePointRandomAngle;
                }

                // The path ends at the first step that overlaps a tile; that step is not added.
                if (isClamped)
                {
                    break;
                }
                else
                {
                    lineList.Add(point);
                }
            }

            List<TentaclePointData> dataList = new List<TentaclePointData>();
            float offsetDistance = tentacleLineDistance;

            // With the default 0.75 the side spacing becomes 1.0125.
            offsetDistance *= 1.35f;
            Vector3 latestPos = transform.position;

            int index = 0;
            foreach (Vector3 linePoint in lineList)
            {
                ++index;
                // Side offsets are measured against the local direction of each path segment, so
                // tentacles follow the wobble.
                angle = BratavexUtility.GetAngle(linePoint - latestPos);

                // i runs -90, 0, 90: left side, on the path and right side. Phase 0 skips the
                // on-path tentacle.
                for (int i = -90; i <= 90; i += 90)
                {
                    if (currentPhase == 0 && i == 0)
                        continue;

                    // Side tentacles spread wider farther out, by 0.1 per step; for example at
                    // step 1 they sit 1.1125 out. The on-path tentacle sits half the spacing ahead
                    // of the point.
                    Vector3 pos = linePoint + BratavexUtility.GetVector3FromAngle(angle + i) *
                        (i != 0 ? (offsetDistance) + index * .1f : offsetDistance * .5f);

                    bool isValid = true;

                    int hitCount;
                    int hitIndex;
                    // A wider 0.25 radius check than the path test keeps side tentacles from
                    // overlapping walls.
                    for (hitCount =
                            Physics2D.CircleCastNonAlloc(pos, 0.25f, Vector2.zero, hits, Mathf.Infinity,
                                CombatManager.TileLayerMask),
                         hitIndex = 0; hitIndex < hitCount; ++hitIndex)
                    {
                        if (CombatManager.Instance.IsTile(hits[hitIndex].transform.gameObject))
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                    {
                        // The delay is tentacleLineMoveDelay times the point's list position, so
                        // with 0.2 step k appears at 0.2*k s.
                        TentaclePointData data = new TentaclePointData(pos,
                            (tentacleLineMoveDelay * lineList.IndexOf(linePoint)));
                        dataList.Add(data);
                    }
                }

                latestPos = linePoint;
            }

            if (dataList.Count > 0)
            {
                if (count == 1)
                {
                    List<TentaclePointData> newDataList = new List<TentaclePointData>(dataList.ToArray());
                    PickRemainTentacle(newDataList, 1);
                }

                tentaclePointDataList.AddRange(dataList);
            }

            RpcPlayLineSoundEventOnPatternChap2();

            ++count;
        }

        yield return new WaitForSeconds(.5f);

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayLineSoundEventOnPatternChap2()
    {
        Line_SoundEvent.Play();
    }

    /// <summary>
    /// Registers one set of anchor lines. Call order sets the dir index used by the fill and wave
    /// patterns, and the lines are split by even and odd index into the wave A and B sets.
    /// </summary>
    public void SetTentacleLine(Transform[] lines)
    {
        List<Transform> linesList = new();
        linesList.AddRange(lines);

        List<Transform> aList = new();
        List<Transform> bList = new();

        for (int i = 0; i < lines.Length; ++i)
        {
            if (i % 2 == 0)
            {
                aList.Add(lines[i]);
            }
            else
            {
                bList.Add(lines[i]);
            }
        }

        tentacleWaveLines_A.Add(aList);
        tentacleWaveLines_B.Add(bList);

        tentacleFillLines.Add(linesList);
    }

    /// <summary>
    /// Server entry for the fill pattern.
    /// </summary>
    public void StartTentacle_Fill(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleFillCoroutine());
    }

    /// <summary>
    /// After the ready and attack handshakes, fills every other anchor line with tentacles, 3 times
    /// in phase 0 or 4 times later, tentacleFillDelay apart. Phase 0 switches the line parity each
    /// time; later phases pick the parity of the line nearest the target and switch between
    /// vertical and horizontal.
    /// </summary>
    IEnumerator TentacleFillCoroutine()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Fill;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        RpcSetAnimationTrigger(0); // ready

        bool isReady = false;
        onPatternReady = () => { isReady = true; };

        while (!isReady)
        {
            yield return new WaitForEndOfFrame();
        }

        // A fixed half-second hold between the ready animation and the attack trigger.
        yield return new WaitForSeconds(.5f);

        RpcSetAnimationTrigger(3); // attacking

        selectedAttackFxPrefab = attackFxPrefab;

        bool isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        int dir = UnityEngine.Random.Range(0, 2);
        int startLineIndex = UnityEngine.Random.Range(0, 2);
        // Picks which wave leaves a standing tentacle: 0 or 1 in phase 0, 0 to 2 in phase 1. A
        // value equal to lineCount never matches.
        int remainChance = UnityEngine.Random.Range(0, currentPhase + 2);

        int lineCount = currentPhase switch
        {
            0 => 3,
            1 => 4,
            _ => 4,
        };

        for (int i = 0; i < lineCount; ++i)
        {
            if (i != 0)
                yield return new WaitForSeconds(this.tentacleFillDelay);

            if (currentPhase >= 1)
            {
                int pickIndex = -1;

                for (int j = 0; j < tentacleFillLines[dir].Count; ++j)
                {
                    if (pickIndex == -1)
                    {
                        pickIndex = j;
                    }
                    else
                    {
                        Vector3 delta1 = tentacleFillLines[dir][pickIndex].position - (Vector3)CurrentLookingPosition;
                        Vector3 delta2 = tentacleFillLines[dir][j].position - (Vector3)CurrentLookingPosition;

                        if (dir == 0 && Mathf.Abs(delta1.x) > Mathf.Abs(delta2.x))
                        {
                            pickIndex = j;
                        }
                        else if (dir == 1 && Mathf.Abs(delta1.y) > Mathf.Abs(delta2.y))
                        {
                            pickIndex = j;
                        }
                    }
                }

                startLineIndex = pickIndex % 2;
            }

            // Darkness or a cancel changes CurrentAction, and this check is what stops the
            // remaining waves.
            if (CurrentAction != Unit_Askard.EAction.Tentacle_Fill)
            {
                yield break;
            }

            List<TentaclePointData> lineDataList = new List<TentaclePointData>();

            for (int j = startLineIndex; j < tentacleFillLines[dir].Count; j += 2)
            {
                // 끝
                Vector3 spawnPointA = tentacleFillLines[dir][j].position + (dir == 0
                    ? Vector3.up * tentacleAreaTop
                    : Vector3.right * tentacleAreaRight);
                // 시작
                Vector3 spawnPointB = tentacleFillLines[dir][j].position + (dir == 0
                    ? Vector3.down * tentacleAreaBottom
                    : Vector3.left * tentacleAreaLeft);

                int segmentCount = dir == 0 ? tentacleCountFillLine : tentacleCountFillLine_H;
                float segmentRatio = 1f / segmentCount;
                for (int k = 0; k < segmentCount; ++k)
                {
                    // Segment centres sit at (k + 0.5)/count of the span; with 7 segments t =
                    // 1/14, 3/14 … 13/14, which keeps both ends half a segment inside.
                    Vector3 pos = Vector3.Lerp(spawnPointA, spawnPointB, segmentRatio * 0.5f + segmentRatio * k);
                    // A delay of zero makes the whole wave appear together, with sideways jitter
                    // across the line.
                    TentaclePointData data = new TentaclePointData(
                        pos + (dir == 0 ? Vector3.right : Vector3.up) *
                        UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f);
                    lineDataList.Add(data);
                }
            }

            if (i == remainChance)
            {
                List<TentaclePointData> newDataList = new List<TentaclePointData>(lineDataList.ToArray());
                PickRemainTentacle(newDataList, 1);
            }

            tentaclePointDataList.AddRange(lineDataList);

            RpcPlayFillSoundEvent();

            if (currentPhase >= 1)
            {
                dir++;
                dir %= 2;
            }
            else
            {
                startLineIndex++;
                startLineIndex %= 2;
            }
        }

        yield return new WaitForSeconds(.5f);

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    [ClientRpc]
    public void RpcPlayFillSoundEvent()
    {
        fill_SoundEvent.Play();
    }

    /// <summary>
    /// Server entry for the wave pattern.
    /// </summary>
    public void StartTentacle_Wave(Transform target)
    {
        if (!isServer)
            return;

        currentTarget = target;

        currentPatternCoroutine = StartCoroutine(CreateTentacleWave());
    }

    /// <summary>
    /// After the same handshakes as fill, sweeps one parity set of lines in a random direction,
    /// tentacleWaveDelay per line. Each wave switches to the other parity and reverses the
    /// direction, and one wave leaves a standing tentacle on one random line.
    /// </summary>
    IEnumerator CreateTentacleWave()
    {
        CurrentAction = Unit_Askard.EAction.Tentacle_Wave;

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        RpcSetAnimationTrigger(0); // ready

        bool isReady = false;
        onPatternReady = () => { isReady = true; };

        while (!isReady)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(.5f);

        RpcSetAnimationTrigger(3); // attacking

        selectedAttackFxPrefab = attackFxPrefab;

        bool isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        int dir = UnityEngine.Random.Range(0, 2);
        int startLineIndex = UnityEngine.Random.Range(0, 2);
        // +1 sweeps lines from first to last and -1 from last to first; the sign flips after every
        // wave.
        int startWaveDir = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
        int remainChance = UnityEngine.Random.Range(0, currentPhase + 2);

        int lineCount = currentPhase switch
        {
            0 => 3,
            1 => 4,
            _ => 4,
        };

        for (int i = 0; i < lineCount; ++i)
        {
            if (i != 0)
            {
                yield return new WaitForSeconds(0.75f);
            }

            // Checked once per wave, so a wave that has begun still finishes its sweep.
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

            // The line index that may leave a standing tentacle, used only in the wave picked by
            // remainChance.
            int remainCheckLineIndex = UnityEngine.Random.Range(0, pickedLine.Count);

            // The loop bounds follow the sweep sign so that both directions visit every line once.
            for (int j = startWaveDir > 0 ? 0 : pickedLine.Count - 1; startWaveDir > 0 ? j < pickedLine.Count : j >= 0; j += startWaveDir)
            {
                Vector3 spawnPointB = pickedLine[j].position + (dir == 0
                    ? Vector3.up * tentacleAreaTop
                    : Vector3.right * tentacleAreaRight);
                Vector3 spawnPointA = pickedLine[j].position + (dir == 0
                    ? Vector3.down * tentacleAreaBottom
                    : Vector3.left * tentacleAreaLeft);

                List<TentaclePointData> lineDataList = new List<TentaclePointData>();

                int segmentCount = dir == 0 ? tentacleCountWaveLine : tentacleCountWaveLine_H;
                float segmentRatio = 1f / segmentCount;
                for (int k = 0; k < segmentCount; ++k)
                {
                    Vector3 pos = Vector3.Lerp(spawnPointB, spawnPointA, segmentRatio * 0.5f + segmentRatio * k);
                    TentaclePointData data = new TentaclePointData(
                        pos + (dir == 0 ? Vector3.right : Vector3.up) *
                        UnityEngine.Random.Range(-tentacleOffset, tentacleOffset), 0f);
                    lineDataList.Add(data);
                }

                if (i == remainChance && j == remainCheckLineIndex)
                {
                    List<TentaclePointData> newDataList = new List<TentaclePointData>(lineDataList.ToArray());
                    PickRemainTentacle(newDataList, 1);
                }

                tentaclePointDataList.AddRange(lineDataList);

                RpcPlayWaveSoundEvent();

                // Stagger between neighbouring lines. A 7-line set with the default 0.25 takes
                // about 1.75 s per wave before the 0.75 s gap.
                yield return new WaitForSeconds(this.tentacleWaveDelay);
            }

            startLineIndex++;
            startLineIndex %= 2;
            startWaveDir *= -1;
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


    /// <summary>
    /// Glitch variant of the point pattern. It traces four arms around centerPos, puts clone
    /// objects at the arm ends facing the centre, dashes the boss above the centre, and after the
    /// handshakes makes the arms grow inward from their ends. Then it places a glitch tentacle at
    /// the centre and removes the clones.
    /// </summary>
    public IEnumerator TentacleGlitchCoroutine(Vector3 centerPos)
    {
        // Uses the Tentacle_Point marker, so the AI sees the same action as the normal point
        // pattern.
        CurrentAction = Unit_Askard.EAction.Tentacle_Point;

        RpcPlayGlitchEffect(1);

        int attackCount = 15;

        int centerCount = 4;

        Dictionary<int, Vector3> latestPoints = new();
        Dictionary<int, bool> isClamped = new();

        Dictionary<int, List<Vector3>> pointsList = new();

        // Arms go diagonally at 45°, 135°, 225° and 315°; each starts 1.5 units from the centre
        // and has up to 15 points.
        float angle = 45f;

        int maxCount = 0;

        for (int i = 0; i < centerCount; ++i)
        {
            float plusAngle = 0f;
            float totalAngle = i * 90f;

            if (!isClamped.ContainsKey(i))
            {
                isClamped.Add(i, false);
            }

            if (!latestPoints.ContainsKey(i))
            {
                latestPoints.Add(i, centerPos + BratavexUtility.GetVector3FromAngle(angle + totalAngle) * 1.5f);
            }

            if (!pointsList.ContainsKey(i))
            {
                pointsList.Add(i, new List<Vector3>());
            }

            for (int j = 0; j < attackCount; ++j)
            {
                if (isClamped[i])
                    break;

                Vector3 dir = BratavexUtility.GetVector3FromAngle(angle + totalAngle +
                                                             UnityEngine.Random.Range(-plusAngle, plusAngle));
                Vector3 pos = latestPoints[i] + dir * tentaclePointDistance;

                if (j == 0)
                {
                    pos -= dir * (tentaclePointDistance * 0.5f);
                }

                bool isValid = true;

                int hitCount;
                int hitIndex;
                for (hitCount =
                        Physics2D.CircleCastNonAlloc(pos, 0.1f, Vector2.zero, hits, Mathf.Infinity,
                            CombatManager.TileLayerMask),
                     hitIndex = 0; hitIndex < hitCount; ++hitIndex)
                {
                    if (CombatManager.Instance.IsTile(hits[hitIndex].transform.gameObject))
                    {
                        isValid = false;
                        isClamped[i] = true;
                        break;
                    }
                }

                plusAngle += currentPhase switch
                {
                    0 => tentaclePointRandomAngle / 10f,
                    1 => tentaclePointRandomAngle / 5f,
                    _ => tentaclePointRandomAngle / 5f,
                };

                if (plusAngle >= this.tentaclePointRandomAngle)
                {
                    plusAngle = this.tentaclePointRandomAngle;
                }

                if (isValid)
                {
                    pointsList[i].Add(pos);
                    latestPoints[i] = pos;
                }
            }

            // maxCount is the longest arm's length and sets the reverse timing below.
            maxCount = Mathf.Max(maxCount, pointsList[i].Count);
        }

        // latestPoints ends as the last point placed on each arm, so each clone stands at its
        // arm's outer end.
        foreach (var point in latestPoints)
        {
            AskardGlitchObject_Tentacle glitch =
                Instantiate(tentaclePatternGlitchPrefab, point.Value, Quaternion.identity);
            NetworkServer.Spawn(glitch.gameObject);
            glitch.SetDir(Mathf.Sign((centerPos - point.Value).x));
            tentacleGlitchs.Add(glitch);
        }

        StartFastMove(centerPos + Vector3.up * 1.5f);

        ChangeFastMoveInfo(150f, true);

        // Unlike the point pattern, this dash has no timeout; the coroutine waits until the boss
        // arrives.
        while (IsMoving)
        {
            yield return null;
        }

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        RpcSetAnimationTrigger(0); // ready

        foreach (var glitch in tentacleGlitchs)
        {
            glitch.PlayAttackReadyAnimation();
        }

        bool isReady = false;
        onPatternReady = () => { isReady = true; };

        while (!isReady)
        {
            yield return null;
        }

        RpcSetAnimationTrigger(1); // attacking
        selectedAttackFxPrefab = attackPointFxPrefab;

        yield return new WaitForSeconds(0.5f); // wait animation pre attack

        yield return new WaitForSeconds(tentaclePointAttackDelay);

        foreach (var glitch in tentacleGlitchs)
        {
            glitch.PlayAttackAnimation();
        }

        RpcSetAnimationTrigger(2); // attack

        bool isStartAttack = false;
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

        List<TentaclePointData> dataList = new();

        // Points are queued from the outer end inward with delay (maxCount - j)*0.05. On the
        // longest arm the outer point appears at 0.05 s and the innermost at maxCount*0.05 s, so
        // the arms close in on the centre.
        for (int i = 0; i < centerCount; ++i)
        {
            for (int j = pointsList[i].Count - 1; j >= 0; --j)
            {
                var data = new TentaclePointData(pointsList[i][j], (maxCount * 0.05f) - (j * 0.05f));
                dataList.Add(data);
            }
        }

        tentaclePointDataList.AddRange(dataList);

        RpcPlayPointSoundEvent();

        // Waits two steps longer than the slowest point, so the glitch tentacle appears only after
        // every arm point has been spawned.
        yield return new WaitForSeconds(((maxCount + 2) * 0.05f));

        var glitchTentacle = Instantiate(tentacleGlitchPrefab, centerPos, Quaternion.identity, transform.parent);
        NetworkServer.Spawn(glitchTentacle.gameObject);
        glitchTentacle.owner = this;
        // Uses the range multiplier at double strength.
        glitchTentacle.SetDamage(RequestStandardDamage() * tentacleRangeDamage * 2f);
        curGlitchTentacle = glitchTentacle;

        // Regular standing tentacles within 2 units of the centre are broken so they do not
        // overlap the glitch tentacle.
        foreach (var tentacle in tentacleList)
        {
            if (tentacle != null)
            {
                if ((centerPos - tentacle.transform.position).magnitude < 2f)
                {
                    tentacle.BreakForce();
                }
            }
        }

        yield return new WaitForSeconds(1f);

        RpcPlayGlitchEffect(2);

        foreach (AskardGlitchObject_Tentacle glitch in tentacleGlitchs)
        {
            glitch.Destroy();
        }

        tentacleGlitchs.Clear();

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    public void StartTentacle_Glitch(Transform target, Vector3 centerPos)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(TentacleGlitchCoroutine(centerPos));
    }

    /// <summary>
    /// Spawn puff for a homing bullet, raised by 0.6 on the body axis.
    /// </summary>
    [ClientRpc]
    public void RpcOnCreateBulletFx(Vector3 createPos)
    {
        SpriteFx.Pool.Spawn(bulletCreateFxPrefab, createPos).SetBodyYPos(0.6f);
    }

    /// <summary>
    /// Server entry for the homing pattern; with glitch, bullets come from a clone beside the boss
    /// instead.
    /// </summary>
    public void StartHomingBullet(Transform target, Vector2 centerPos, bool glitch)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(HomingBulletCoroutine(centerPos, glitch));
    }

    /// <summary>
    /// Replaces any earlier warnings with five ellipses 72° apart on a ring of radius 3, flattened
    /// to 0.75 in y. With glitch, the ring is moved 2.5 units toward dir and 0.75 down. This
    /// matches the bullet positions in HomingBulletCoroutine.
    /// </summary>
    [ClientRpc]
    void RpcCreateHomingAttackWarning(bool glitch, float dir)
    {
        // Warnings show when there is no CombatManager or when it allows this unit's warnings.
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            if (homingWarningInstances.Count > 0)
            {
                for (int i = 0; i < homingWarningInstances.Count; ++i)
                {
                    homingWarningInstances[i].Despawn();
                }

                homingWarningInstances.Clear();
            }

            int mult = 5;

            for (int i = 0; i < mult; ++i)
            {
                Vector3 dir2 = BratavexUtility.GetVector3FromAngle(360f / mult * i);
                dir2.y *= 0.75f;

                Vector3 pos = transform.position + dir2 * 3f;

                if (glitch)
                {
                    pos = transform.position + Vector3.right * dir * 2.5f + Vector3.down * 0.75f +
                          dir2 * 3f;
                }

                homingWarningInstances.Add(AOEWarningFactory.CreateAoe_Ellipse(transform.position,
                    pos + Vector3.down * 0.01f,
                    AOEWarningFactory.HostileWarningColor, 0.5f, homingBulletWarningTime));
            }
        }
    }

    /// <summary>
    /// Fires a ring of five homing bullets 0.05 s apart after the range-attack event, plus three
    /// inner bullets in hard mode. The glitch variant first waits a second and spawns a clone 5
    /// units toward centerPos, then fires stronger glitch bullets from a ring next to the boss.
    /// Afterwards it waits 2 s.
    /// </summary>
    private IEnumerator HomingBulletCoroutine(Vector2 centerPos, bool glitch)
    {
        CurrentAction = Unit_Askard.EAction.HomingBullet;

        if (!glitch)
        {
            Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
            RpcSetDir(Mathf.Sign(delta.x));
        }
        else
        {
            // Glitch setup: the boss faces centerPos and the clone stands 5 units on that side
            // facing back, with one second before and one after.
            yield return new WaitForSeconds(1f);

            // create glitch
            Vector2 tmp = centerPos - (Vector2)transform.position;
            RpcPlayGlitchEffect(1);

            float dir = Mathf.Sign(tmp.x);

            RpcSetDir(dir);

            var glitch_homing = Instantiate(tentaclePatternGlitchPrefab,
                transform.position + Vector3.right * dir * 5f, Quaternion.identity);
            NetworkServer.Spawn(glitch_homing.gameObject);
            glitch_homing.SetDir(-dir);
            tentacleGlitchs.Add(glitch_homing);
        }

        yield return new WaitForSeconds(1f);

        foreach (var glitchObject in tentacleGlitchs)
        {
            glitchObject.PlayRangeAttackAnimation();
        }

        RpcSetAnimationTrigger(5); // attacking

        selectedAttackFxPrefab = attackFxPrefab;

        bool isStartAttack = false;
        onPatternAttack = () => { isStartAttack = true; };

        // The server's current facing is sent along so client warnings use the same offset as the
        // bullets.
        RpcCreateHomingAttackWarning(glitch, TopdownRigidbody.Direction);

        while (!isStartAttack)
        {
            yield return new WaitForEndOfFrame();
        }

        savedTargetPosition = CurrentLookingPosition;

        // Hard mode adds three bullets 120° apart at radius 1.2, which start homing sooner (0.75)
        // than the outer ring.
        if (HardPatternActivated)
        {
            for (int i = 0; i < 3; ++i)
            {
                Vector3 dir2 = BratavexUtility.GetVector3FromAngle(120 * i);
                dir2.y *= 0.75f;

                Vector3 pos = transform.position + dir2 * 1.2f;

                RpcOnCreateBulletFx(pos);

                Bullet bullet = Bullet.Pool.Spawn(homingBulletPrefab, pos + Vector3.down * 0.01f, false,
                    EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * homingBulletDamage,
                    25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), .6f, pos,
                    pos + dir2 * 3f);

                bullet.TurnOnHoming(true, null, .75f);

                createdHomingBulletList.Add(bullet);
            }
        }

        // Five bullets 72° apart on a radius-3 ellipse; each starts homing after a random 1 to 2
        // s.
        const int bulletCount = 5;

        for (int i = 0; i < bulletCount; ++i)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(360f / bulletCount * i);
            dir.y *= 0.75f;
            Vector3 pos = transform.position + dir * 3f;

            // Same offset as the warning: 2.5 units along the facing and 0.75 down.
            if (glitch)
            {
                pos = transform.position + Vector3.right * TopdownRigidbody.Direction * 2.5f + Vector3.down * 0.75f +
                      dir * 3f;
            }

            RpcOnCreateBulletFx(pos);

            GameObject prefab = homingBulletPrefab;

            if (glitch)
            {
                prefab = homingBulletGlitchPrefab;
            }

            // Glitch bullets use their own prefab and deal 1.25 times the damage.
            Bullet bullet = Bullet.Pool.Spawn(prefab, pos + Vector3.down * 0.01f, false,
                EDamageFromType.DirectAttack, "BasicAttack",
                RequestStandardDamage() * homingBulletDamage * (glitch ? 1.25f : 1f),
                25, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), .6f, pos,
                pos + dir * 3f);

            bullet.TurnOnHoming(true, null, UnityEngine.Random.Range(1f, 2f));

            createdHomingBulletList.Add(bullet);

            yield return new WaitForSeconds(.05f);
        }

        float waitTimer = 0f;

        while (waitTimer < 2f)
        {
            waitTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if (glitch)
        {
            RpcPlayGlitchEffect(2);

            foreach (var t in tentacleGlitchs)
            {
                t.Destroy();
            }

            tentacleGlitchs.Clear();
        }

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    /// <summary>
    /// Server entry for the laser pattern; glitch adds two clone lasers at other hover points.
    /// </summary>
    public void StartLaser(Transform target, bool glitch)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(LaserCoroutine(glitch));
    }

    /// <summary>
    /// Server wrapper that asks every client to create a screen warning for the laser point index.
    /// </summary>
    public void CreateLaserWarning(int idx)
    {
        if (!isServer)
            return;

        RpcCreateLaserWarning(idx);
    }

    /// <summary>
    /// Places a warning at the camera observer and files it under the point index, so
    /// RpcFireLaserWarning can fire all warnings for that point together.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserWarning(int idx)
    {
        AskardLaserWarning warn = Instantiate(laserWarningPrefab, GameCamera.Instance.Observer.transform.position,
            Quaternion.identity);
        warn.Initialize(GameCamera.Instance.Observer.transform, idx);

        if (laserWarnings.ContainsKey(idx))
        {
            laserWarnings[idx].Add(warn);
        }
        else
        {
            laserWarnings.Add(idx, new List<AskardLaserWarning>() { warn });
        }
    }

    /// <summary>
    /// Shows the sweep area as a fan at the laser origin. Its width is 2*laserStartAngle and its
    /// speed is 0.75*laserMoveSpeedAngle, and the fan turns 90° and runs the other way when moveDir
    /// is 1.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserAreaWarning(float startAngle, int moveDir)
    {
        UI_AOEWarning_AskardLaser laserWarning =
            UIManager.Pool.Spawn<UI_AOEWarning_AskardLaser>(laserReadyFxPoint.position);
        laserWarning.transform.localEulerAngles = new Vector3(0f, 0f, startAngle + (moveDir == 1 ? 90f : 0f));
        laserWarning.SetAngle(laserStartAngle * 2f, laserMoveSpeedAngle * 0.75f);
        laserWarning.SetColor(AOEWarningFactory.HostileWarningColor);
        laserWarning.SetClockwise(moveDir != 1);
    }

    /// <summary>
    /// Server wrapper that fires the screen warnings for one laser point index on all clients.
    /// </summary>
    public void FireLaserWarning(int idx)
    {
        if (!isServer)
            return;

        RpcFireLaserWarning(idx);
    }

    /// <summary>
    /// Fires and clears the warnings for idx; an index with no entry is ignored.
    /// </summary>
    [ClientRpc]
    public void RpcFireLaserWarning(int idx)
    {
        if (!laserWarnings.ContainsKey(idx))
            return;

        foreach (var warn in laserWarnings[idx])
        {
            if (warn != null)
                warn.Fire();
        }

        laserWarnings[idx].Clear();
    }


    /// <summary>
    /// Flies to a random laser point, passing through tiles and invulnerable once the wind-up ends,
    /// fixes a clamped target and, after laserFireWaitTime plus the warning time, sweeps a laser
    /// across it with growing turn speed. Then it returns to defaultPosition and lands. In glitch
    /// mode two clones fire from two other points, one second apart.
    /// </summary>
    IEnumerator LaserCoroutine(bool glitch)
    {
        laserGlitchs.Clear();

        CurrentAction = Unit_Askard.EAction.LaserBullet;

        // The shuffled copy is used to draw distinct points, so the boss and the clones never
        // share a point; glitch mode needs at least three entries.
        List<Transform> copyedList = laserPoints.ToList();
        copyedList.Shuffle();

        Transform point = copyedList.GetRandom();
        copyedList.Remove(point);
        // Warnings are keyed by the index in laserPoints, not in the shuffled copy, so all clients
        // agree on the id.
        int laserPointIndex = laserPoints.IndexOf(point);

        StartFastMove(point.position);

        if (!isFlying)
        {
            TopdownRigidbody.SetFlyState(true);
        }

        isFlying = true;
        TopdownRigidbody.canMoveThroughTileLayer = true;

        // Waiting out the dash wind-up means invulnerability starts when the boss actually begins
        // to move.
        yield return new WaitForSeconds(movingDelayTimer.time);

        StartInvulnerable();

        while (IsMoving)
        {
            yield return null;
        }

        if (glitch)
        {
            RpcPlayGlitchEffect(1);

            // The two clones get delayIndex 0 and 1 in random order, so their fire times differ by
            // one second.
            int delayIndex = UnityEngine.Random.Range(0, 2);

            for (int i = 0; i < 2; ++i)
            {
                if (i >= 1)
                {
                    // 0 1, 1 0, 0 1
                    delayIndex++;
                    delayIndex %= 2;
                }

                point = copyedList.GetRandom();
                copyedList.Remove(point);

                Vector3 pos = point.position;

                AskardGlitchObject_Laser glitchObject = Instantiate(laserGlitchPrefab, pos, Quaternion.identity);
                NetworkServer.Spawn(glitchObject.gameObject);

                int posIndex = laserPoints.IndexOf(point);
                int glitchMoveDir = BratavexUtility.GetRandomSign(0);
                CreateLaserWarning(posIndex);
                // Each clone waits laserFireWaitTime plus 0.75 of the warning time plus its
                // one-second stagger, and sweeps a random way.
                glitchObject.StartLaser(this, laserStartAngle, laserMoveSpeedAngle, glitchMoveDir,
                    laserFireWaitTime + laserWarningTime * 0.75f + 1f * delayIndex, laserWarningTime,
                    posIndex, delayIndex);

                laserGlitchs.Add(glitchObject);
            }

            laserGlitchs.Shuffle();
        }

        // The target is clamped to ±7 by ±4 around centerPoint, so the sweep always covers the
        // arena core.
        laserTargetPoint = CurrentLookingPosition;
        laserTargetPoint.x = Mathf.Clamp(laserTargetPoint.x, centerPoint.x - 7f, centerPoint.x + 7f);
        laserTargetPoint.y = Mathf.Clamp(laserTargetPoint.y, centerPoint.y - 4f, centerPoint.y + 4f);
        Vector3 delta = laserTargetPoint - transform.position;

        int moveDir = BratavexUtility.GetRandomSign(0);

        // Fixing the target stops the client aim warning from turning in Update.
        laserTargetLocked = true;

        Vector3 delta2 = laserTargetPoint - laserReadyFxPoint.position;
        // The laser starts laserStartAngle to one side of the target direction and ends the same
        // amount on the other side, a 60° sweep with the defaults.
        float curAngle = BratavexUtility.GetAngle(delta2) + laserStartAngle * -moveDir;
        CreateLaserWarning(laserPointIndex);
        RpcSetDir(Mathf.Sign(delta.x));
        RpcSetAnimationTrigger(9);

        float timer = 0f;

        // Counted by frame time, not WaitForSeconds, so this wait stops with the coroutine in the
        // same frame when a cancel happens.
        while (timer <= laserFireWaitTime)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        RpcCreateLaserAreaWarning(curAngle, moveDir);

        yield return new WaitForSeconds(laserWarningTime - 0.1f);

        yield return new WaitForSeconds(.1f);

        RpcSetAnimationTrigger(10);

        float turnAngleSpeed = 0f;

        // Phase 0 uses the first laser prefab and later phases use the phase 2 prefab, both from
        // laserReadyFxPoint.
        if (currentPhase == 0)
        {
            Bullet bullet = Bullet.Pool.Spawn(laserBulletPrefab, laserReadyFxPoint.position, false,
                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * laserBulletDamage,
                5, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f,
                laserReadyFxPoint.position, laserReadyFxPoint.position + BratavexUtility.GetVector3FromAngle(curAngle));
            curLaser = bullet.GetComponent<BulletMoveModule_Laser>();
        }
        else
        {
            Bullet bullet = Bullet.Pool.Spawn(laserBulletPhase2Prefab, laserReadyFxPoint.position, false,
                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * laserBulletDamage,
                5, 5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f,
                laserReadyFxPoint.position, laserReadyFxPoint.position + BratavexUtility.GetVector3FromAngle(curAngle));
            curLaser = bullet.GetComponent<BulletMoveModule_Laser>();
        }

        FireLaserWarning(laserPointIndex);

        // The turn speed grows by laserMoveSpeedAngle every second, so the angle covered is about
        // 100·t² with the default 200. The 60° sweep ends after roughly 0.78 s. The loop also ends
        // if the laser bullet despawns on its own.
        while (curLaser.Bullet.IsSpawned)
        {
            // delta2 was fixed at lock-on, so the sweep ends relative to the locked target even if
            // the boss or player moves.
            float delta22 = BratavexUtility.GetAngle(delta2) + laserStartAngle * moveDir;

            curAngle = Mathf.MoveTowardsAngle(curAngle, delta22, turnAngleSpeed * Time.deltaTime);

            curLaser.SetLaserAngle(curAngle);

            turnAngleSpeed += laserMoveSpeedAngle * Time.deltaTime;

            // MoveTowardsAngle lands exactly on the end angle, so this test becomes true on the
            // frame the sweep completes.
            if (Mathf.Abs(curAngle - delta22) <= Mathf.Epsilon)
            {
                curLaser.Bullet.DestroySelf();
                RpcDespawnLaserReadyFx();
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        RpcSetAnimationTrigger(11);

        if (!glitch)
        {
            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        // Invulnerability ends once the wind-up of the return dash has passed, and flying and tile
        // pass-through stay on until the boss arrives.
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

        laserTargetLocked = false;
        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    /// <summary>
    /// Shows a 2 by 10 aim line from the laser origin toward targetPos that lasts laserWarningTime
    /// minus 0.25 s and is kept at a fixed scale.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserWarning(Vector3 targetPos)
    {
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector3 pos = laserReadyFxPoint.position;
            Vector3 delta = targetPos - pos;
            Vector2 readyWarningSize = new Vector2(2f, 10f);

            laserWarningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(pos,
                readyWarningSize, BratavexUtility.GetAngleFromVector(delta.normalized), laserWarningTime - .25f, 1f,
                AOEWarningFactory.HostileWarningColor);
            laserWarningInstance.TurnOffScale();
        }
    }

    /// <summary>
    /// Server wrapper that asks every client to spawn the laser charge effect.
    /// </summary>
    public void CreateLaserReadyFx()
    {
        if (!isServer)
            return;

        RpcCreateLaserFx();
    }

    /// <summary>
    /// Uses the phase 1 or phase 2 charge effect depending on currentPhase, facing the boss's
    /// current direction.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaserFx()
    {
        if (currentPhase == 0)
        {
            laserReadyFx = SpriteFx.Pool.Spawn(laserReadyFxPrefab, laserReadyFxPoint.position);
        }
        else
        {
            laserReadyFx = SpriteFx.Pool.Spawn(laserReadyPhase2FxPrefab, laserReadyFxPoint.position);
        }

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

    /// <summary>
    /// Server entry for the stomp pattern.
    /// </summary>
    public void StartStomp(Transform target, Vector3 centerPos, bool glitch)
    {
        if (!isServer)
            return;

        currentTarget = target;
        currentPatternCoroutine = StartCoroutine(StompCoroutine(centerPos, glitch));
    }

    /// <summary>
    /// Lifts the boss to stompPosition above the clamped target with gravity off and shows a
    /// warning. After stompWaitTime (plus the clone stagger in glitch mode) it drops with strong
    /// gravity, and on landing it deals a melee hit and fires a ring of bullets. Glitch mode adds
    /// two clones that stomp first.
    /// </summary>
    IEnumerator StompCoroutine(Vector3 centerPos, bool glitch)
    {
        stompGlitchs.Clear();

        CurrentAction = Unit_Askard.EAction.stompAttack;

        stompPhase = 0;

        RpcSetAnimationTrigger(12); // ready

        Vector2 delta = CurrentLookingPosition - (Vector2)transform.position;
        RpcSetDir(Mathf.Sign(delta.x));

        // stompPhase 1 marks the airborne hover, which CancelCurrentAction uses to restore
        // gravity.
        stompPhase = 1;

        RpcOnCreateHoveringFx(transform.position, TopdownActor.CenterYPos);
        isHovering = false;

        // The target is clamped to 10.5 by 5 around centerPos, and z carries the hover height
        // given to ReqSetPosition.
        Vector3 pos = CurrentLookingPosition;
        pos.x = Mathf.Clamp(pos.x, centerPos.x - 10.5f, centerPos.x + 10.5f);
        pos.y = Mathf.Clamp(pos.y, centerPos.y - 5f, centerPos.y + 5f);
        pos.z = stompPosition;

        ReqSetPosition(pos, true);

        if (glitch) // random pos sequence
        {
            RpcPlayGlitchEffect(1);

            // Clones land on either side of the line from target to centre: the first is rotated
            // 25–50° one way and the second the other way, stompGlitchDistance out plus up to 1
            // unit of noise, clamped to 10 by 6.
            Vector3 delta2 = centerPos - (Vector3)CurrentLookingPosition;

            int delayIndex = 0;
            int add = -1;
            const int mult = 2;

            for (int i = 0; i < mult; ++i)
            {
                Vector3 dir2 = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngleFromVector(delta2) +
                                                              UnityEngine.Random.Range(25f, 50f) * add);
                dir2.y *= 0.75f;
                Vector3 pos2 = (Vector3)CurrentLookingPosition + dir2 * stompGlitchDistance + (Vector3)UnityEngine.Random.insideUnitCircle;
                pos2.x = Mathf.Clamp(pos2.x, centerPos.x - 10f, centerPos.x + 10f);
                pos2.y = Mathf.Clamp(pos2.y, centerPos.y - 6f, centerPos.y + 6f);

                AskardGlitchObject_Stomp glitchObject = Instantiate(stompGlitchPrefab, pos2, Quaternion.identity);
                NetworkServer.Spawn(glitchObject.gameObject);
                // Clone i stomps at stompWaitTime + i*stompGlitchWaitTime: 2 s and 2.75 s with the
                // defaults.
                glitchObject.StartStomp(this, pos2, stompPosition, stompWaitTime + stompGlitchWaitTime * delayIndex,
                    delayIndex);
                stompGlitchs.Add(glitchObject);
                ++delayIndex;

                add += 2;
            }
        }

        // Zero gravity velocity and scale keep the boss hanging at the hover height until the
        // drop.
        TopdownRigidbody.SetGravityVelocityAndScale(0f, 0f);

        // A one-frame wait before the client ready effects and warnings are sent.
        yield return null;

        if (!glitch)
        {
            RpcCreateStompReadyFx();

            RpcCreateImpactAttackFx();

            RpcCreateStompAttackWarning(pos, stompWaitTime);

            yield return new WaitForSeconds(stompWaitTime); // wait ready animation
        }
        else
        {
            RpcCreateStompAttackWarning(pos, stompWaitTime + stompGlitchWaitTime * 2f);

            // The boss stomps after both clones, at stompWaitTime + 2*stompGlitchWaitTime (3.5 s
            // with the defaults), and its ready effect appears in the last second.
            yield return new WaitForSeconds(stompWaitTime + stompGlitchWaitTime * 2f - 1f);

            RpcCreateStompReadyFx();

            RpcCreateImpactAttackFx();

            yield return new WaitForSeconds(1f);
        }

        RpcDespawnStompReadyFx();

        // Strong downward gravity for a quick drop; the fall animation trigger is sent just after.
        TopdownRigidbody.SetGravityVelocityAndScale(-40f, 1f);

        RpcSetAnimationTrigger(13);

        while (!TopdownRigidbody.IsGrounded)
        {
            yield return null;
        }

        RpcCreateStompFx();

        isHovering = true;
        stompPhase = 2;

        // The height is reset to zero after landing so that later effects spawn at ground level.
        TopdownRigidbody.YPosition = 0f;

        MeleeCollision.Pool.Spawn(stompCollisionPrefab.gameObject, transform.position, false,
            EDamageFromType.None, null, RequestStandardDamage() * stompDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0f,
            transform.position, transform.position);

        RpcStompShakeCamera();

        // The ring starts at half a step plus a random rotation. With 8 bullets they sit 45°
        // apart, starting between 22.5° and 382.5°.
        float angle = 360f / stompBulletCount * 0.5f + UnityEngine.Random.Range(0f, 360f);

        for (float i = 0; i < 360; i += 360f / stompBulletCount)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(angle + i);
            dir.y *= 0.75f;

            Bullet bullet = Bullet.Pool.Spawn(stompBulletPrefab, transform.position + dir * 1f, false,
                EDamageFromType.None, null, RequestStandardDamage() * stompDamage, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0.3f,
                transform.position, transform.position + dir);
        }

        yield return new WaitForSeconds(1f);

        CurrentAction = Unit_Askard.EAction.None;
        currentPatternCoroutine = null;
    }

    /// <summary>
    /// Landing impact on a client: a strong radial distortion at the boss and the stomp effect at
    /// its point.
    /// </summary>
    [ClientRpc]
    public void RpcCreateStompFx()
    {
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Strong);
        SpriteFx.Pool.Spawn(stompFxPrefab, stompFxPoint.position);
    }

    /// <summary>
    /// Ground ellipse at the target that disappears 0.5 s before the stomp lands.
    /// </summary>
    [ClientRpc]
    void RpcCreateStompAttackWarning(Vector3 pos, float time)
    {
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            AOEWarningFactory.CreateAoe_Ellipse(pos, pos, AOEWarningFactory.HostileWarningColor, 8f, time - .5f);
        }
    }

    /// <summary>
    /// Front and back ready effects share a ground position and are raised to the boss's current
    /// height plus the point's local offset.
    /// </summary>
    [ClientRpc]
    public void RpcCreateStompReadyFx()
    {
        Vector3 pos = new Vector3(stompReadyFxPoint.position.x, transform.position.y + 0.0001f);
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

    /// <summary>
    /// Short vertical camera shake on stomp impact.
    /// </summary>
    [ClientRpc]
    public void RpcStompShakeCamera()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,
            EShakeCameraType.Impact, Vector2.up * 0.1875f, 0.2f, 1f);
    }

    /// <summary>
    /// Restarts the strike if one is pending, so only the latest position and direction are used.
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

    /// <summary>
    /// Shows a 1 by 13 warning, then a second later fires a bullet on the server at 4 times
    /// standard damage, unless darkness has started meanwhile.
    /// </summary>
    private IEnumerator BloodyRainCoroutine(Vector3 pos, float xDir)
    {
        RpcCreateBloodyRainWarning(pos);

        yield return new WaitForSeconds(1f);

        if (isServer && CurrentAction != Unit_Askard.EAction.Darkness)
        {
            Bullet.Pool.Spawn(bloodRainBulletPrefab, pos, false,
                EDamageFromType.None, null, RequestStandardDamage() * 4, 25, 5f, this, GetHostileFactionLayers(EDamageFromType.None), 0.3f, pos,
                pos + new Vector3(xDir, 0f, 0f));
        }

        bloodyRainCoroutine = null;
    }

    [ClientRpc]
    public void RpcCreateBloodyRainWarning(Vector3 pos)
    {
        AOEWarningFactory.CreateAoe_Rectangle(pos, pos, AOEWarningFactory.HostileWarningColor, new Vector2(1f, 13f), 1f);
    }

    /// <summary>
    /// Only sends the simple bullet animation trigger; the shot comes from the animation event
    /// FireSimpleBulletAnimation.
    /// </summary>
    public void StartSimpleBullet()
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(14);

        CurrentAction = Unit_Askard.EAction.None;
    }

    public void SummonStaff()
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(6);
    }

    /// <summary>
    /// Plays the phase-up animation and queues an action for PhaseUpEnd to run.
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
    /// Animation event: runs and clears every queued phase-up action.
    /// </summary>
    public void PhaseUpEnd()
    {
        if (!isServer)
            return;

        onPhaseUpEnd?.Invoke();
        onPhaseUpEnd = null;
    }

    /// <summary>
    /// Moves to the next phase counter and switches speech bubbles on all clients.
    /// </summary>
    public void PhaseUp()
    {
        if (!isServer)
            return;

        currentPhase += 1;

        RpcSetSpeechBubbleType(ESpeechBubbleType.Askard);
    }

    [ClientRpc]
    public void RpcSetSpeechBubbleType(ESpeechBubbleType type)
    {
        speechBubbleType = type;
    }

    public void ForceChangePhase2Animation()
    {
        if (!isServer)
            return;

        RpcForceChangePhase2Animation();
    }

    /// <summary>
    /// Sets the trigger that drives the FSM's ANY → PHASE_2_IDLE transition.
    /// </summary>
    [ClientRpc]
    public void RpcForceChangePhase2Animation()
    {
        forceChangePhase2AnimationTrigger.SetValue(true);
    }

    /// <summary>
    /// Maps indices to triggers: 0 ready, 1 cycle, 2 cycle end, 3 doing, 4 second swing, 5 range, 6
    /// staff, 7 phase up, 8 battle start, 9 laser, 10 laser fire, 11 laser end, 12 stomp, 13 stomp
    /// fall, 14 simple bullet. Other values do nothing.
    /// </summary>
    [ClientRpc]
    public void RpcSetAnimationTrigger(int idx)
    {
        switch (idx)
        {
            case 0:
                attackReadyTrigger.SetValue(true);
                break;
            case 1:
                attackDoingCycleTrigger.SetValue(true);
                break;
            case 2:
                attackDoingCycleEndTrigger.SetValue(true);
                break;
            case 3:
                attackDoingTrigger.SetValue(true);
                break;
            case 4:
                attackSecondTrigger.SetValue(true);
                break;
            case 5:
                rangeAttackTrigger.SetValue(true);
                break;
            case 6:
                summonStaffTrigger.SetValue(true);
                break;
            case 7:
                phaseUpTrigger.SetValue(true);
                break;
            case 8:
                battleStartTrigger.SetValue(true);
                break;
            case 9:
                laserAttackTrigger.SetValue(true);
                break;
            case 10:
                laserFireTrigger.SetValue(true);
                break;
            case 11:
                laserEndTrigger.SetValue(true);
                break;
            case 12:
                stompAttackTrigger.SetValue(true);
                break;
            case 13:
                stompStartTrigger.SetValue(true);
                break;
            case 14:
                simpleBulletAttackTrigger.SetValue(true);
                break;
        }
    }

    /// <summary>
    /// Sets the facing (the sign of x) on every client.
    /// </summary>
    [ClientRpc]
    public void RpcSetDir(float dir)
    {
        TopdownRigidbody.Direction = dir;
    }

    /// <summary>
    /// Animation event: sends the selected attack effect to clients as an index, since the clients
    /// look up the prefab in the same fields.
    /// </summary>
    public void CreateAttackFx()
    {
        if (!isServer)
            return;

        RpcOnCreateAttackFx(GetAttackFxIdx(selectedAttackFxPrefab));
    }

    /// <summary>
    /// Must stay in step with the switch in RpcOnCreateAttackFx; a null or unlisted prefab gives
    /// -1, for which clients spawn nothing.
    /// </summary>
    public int GetAttackFxIdx(GameObject fxPrefab)
    {
        if (fxPrefab == null)
            return -1;

        if (fxPrefab == attackFxPrefab)
        {
            return 0;
        }
        else if (fxPrefab == smallAttackFxPrefab)
        {
            return 1;
        }
        else if (fxPrefab == rangeAttackFxPrefab)
        {
            return 2;
        }
        else if (fxPrefab == secondAttackFxPrefab)
        {
            return 3;
        }
        else if (fxPrefab == attackPointFxPrefab)
        {
            return 4;
        }
        else if (fxPrefab == attackPointCycleFxPrefab)
        {
            return 5;
        }
        else if (fxPrefab == attackPointDoingFxPrefab)
        {
            return 6;
        }

        return -1;
    }

    /// <summary>
    /// Resolves the index to a prefab and spawns it just below the boss, facing the boss direction
    /// and parented so it follows the boss.
    /// </summary>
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
            default:
                break;
        }

        if (prefab != null)
        {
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
    /// Animation event: releases a pattern waiting for the ready stage; the callback is cleared so
    /// it runs only once.
    /// </summary>
    public void AttackReadyEndAnimation()
    {
        if (!isServer)
            return;

        onPatternReady?.Invoke();
        onPatternReady = null;
    }

    /// <summary>
    /// Animation event: releases a pattern waiting for the attack frame, once.
    /// </summary>
    public void AttackAnimation()
    {
        if (!isServer)
            return;

        onPatternAttack?.Invoke();

        onPatternAttack = null;
    }

    /// <summary>
    /// Animation event: spawns the simple bullet as a networked object at the boss position.
    /// </summary>
    public void FireSimpleBulletAnimation()
    {
        if (isServer && simpleBulletPrefab)
        {
            NetworkServer.Spawn(Instantiate(simpleBulletPrefab, transform.position, Quaternion.identity));
        }
    }

    public void EndSimpleBulletAnimation()
    {
        if (!isServer)
            return;

        CurrentAction = Unit_Askard.EAction.None;
    }

    /// <summary>
    /// Two puffs per call, facing outward: right offset facing right and left offset facing left,
    /// using pair index 0 or 1.
    /// </summary>
    [ClientRpc]
    public void RpcCreateHoveringDust(int index)
    {
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_R[index]).Direction = 1f;
        SpriteFx.Pool.Spawn(hoveringDustFxPrefab, transform.position + hoveringDustFxPoints_L[index]).Direction = -1f;
    }

    /// <summary>
    /// Dash trail: a white silhouette of the current body sprite that lasts 0.4.
    /// </summary>
    [ClientRpc]
    public void RpcCreateSilFx()
    {
        SilhouetteFx.Pool.Spawn(transform.position + Vector3.up * 0.001f).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white,
            transform.localScale, 0.4f);
    }

    /// <summary>
    /// Sends trigger 8, which takes the FSM from IDLE into PHASE_1_START.
    /// </summary>
    public void BeginBattlePhase()
    {
        if (!isServer)
            return;

        RpcSetAnimationTrigger(8);
    }

    #region Anim Method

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
        SpriteFx.Pool.Spawn(phaseChangeFxPrefab, transform.position + Vector3.down * 0.0001f)
            .SetBodyYPos(TopdownActor.CenterYPos);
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
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,
            EShakeCameraType.Impact, Vector2.one * 0.075f, 0.2f, 1f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, .25f), 0.25f, EFlashScreenTImeType.SCALED);
    }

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
        SpriteFx.Pool.Spawn(hoveringFxPrefab, pos).SetBodyYPos(yPos);
    }

    /// <summary>
    /// Animation event: plays the impact effect and fires the impact attack at the current target,
    /// or at a random point up to 5 units away when there is none.
    /// </summary>
    public void CreateImpactAttack()
    {
        if (!isServer)
            return;

        RpcCreateImpactAttackFx();

        Vector3 targetPos = transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 5f;

        if (currentTarget)
        {
            targetPos = currentTarget.position;
        }

        impactFireData.CreateAttack(EDamageFromType.DirectAttack, 0f, null, false, this, transform.position, targetPos,
            0f, null, null, 1f, null, false, 0f, 1f, 0);
    }

    [ClientRpc]
    public void RpcCreateImpactAttackFx()
    {
        SpriteFx.Pool.Spawn(ImpactFxPrefab, transform.position + Vector3.down * 0.0001f)
            .SetBodyYPos(TopdownActor.CenterYPos);
    }

    /// <summary>
    /// Starts the dying animation: turns off hovering, steering and movement and lowers
    /// canBeTarget.
    /// </summary>
    public void StartDead()
    {
        if (!isServer)
            return;

        isHovering = false;
        isRuningDyingAnimation = true;
        canBeTarget--;

        useSteeringAim = false;
        CanMove = false;
    }

    /// <summary>
    /// Animation event: clearing the flag moves both animators from DIE_LOOP to DIE_END.
    /// </summary>
    public void DeadLoopEnd()
    {
        if (!isServer)
            return;

        isRuningDyingAnimation = false;
    }

    /// <summary>
    /// Plays the camera glitch effect of the given type; patterns use 1 at the start of a glitch
    /// and 2 at the end.
    /// </summary>
    [ClientRpc]
    public void RpcPlayGlitchEffect(int type)
    {
        GameCamera.Instance.glitch.Play(type);
    }

    /// <summary>
    /// Jumps both animators to the death end through their ANY transitions.
    /// </summary>
    public void SkipDramaticDieAnimation()
    {
        if (!isServer)
            return;

        RpcSkipDramaticDieAnimation();
    }

    [ClientRpc]
    public void RpcSkipDramaticDieAnimation()
    {
        skipDramaticDieTrigger.SetValue(true);
        skipDramaticDie_RedTrigger.SetValue(true);
    }
    #endregion

    #region Pattern Phase2

    /// <summary>
    /// One queued tentacle spawn: a position, a countdown delay, and whether it becomes a standing
    /// tentacle instead of a bullet. It is a class, so PickRemainTentacle can mark an instance
    /// through a copied list.
    /// </summary>
    private class TentaclePointData
    {
        public Vector3 point;
        private Timer delayTimer;
        public bool IsRemain { get; private set; }

        /// <summary>
        /// The default 0.35 s delay only applies when no time is passed; every caller here passes
        /// one.
        /// </summary>
        public TentaclePointData(Vector3 point,
            float time = .35f)
        {
            this.point = point;

            delayTimer = new(time);
        }

        public void SetRemain()
        {
            IsRemain = true;
        }

        /// <summary>
        /// Advances the countdown and returns what the Timer reports; Update spawns the point and
        /// removes it once this returns true.
        /// </summary>
        public bool Update(float deltaTime)
        {
            return delayTimer.Update(deltaTime);
        }
    }

    #endregion
}
