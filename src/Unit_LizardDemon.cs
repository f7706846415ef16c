/*
 * Runs a networked boss whose server starts attack patterns and whose clients play the matching
 * animations, warnings and effects. Each pattern entry starts only when currentAction is None,
 * claims it, and signals clients through a ClientRpc or SyncVar that an animation trigger or FSM
 * criterion reads. Anim_* animation events then apply hits on the server and effects on clients,
 * and each pattern's end event frees currentAction. Update runs the timed server work: dash motion
 * and hits, sword spheres, lane tracking and the two-stage blast. The cancel methods reset that
 * shared state on both sides, and trueDiePhase drives the shattering death.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// IHardPatternUnit is met through HardPatternActivated, which adds one sword sphere to Twister and
/// switches HeadSmash to its double animation.
/// </summary>
public class Unit_LizardDemon : UnitAvatar, IHardPatternUnit
{
    #region Animation
    /// <summary>
    /// Values held in currentAction; the pattern methods set BasicAttack, BasicAttackDouble,
    /// HeadSmash, HeadSmash_Double, Twister, Sunken, Dash and InAndOut, and None means a new
    /// pattern may start.
    /// </summary>
    public enum EAnimation
    {
        None,

        BasicAttack,
        BasicAttackDouble,

        HeadSmash,
        HeadSmash_Double,

        Twister,

        SunkenBegin,
        SunkenLoop,
        SunkenEnd,

        CounterBegin,
        CounterLoop,
        CounterEnd,
        CounterEnd_Success,

        Scratch,

        LifeDecreased,

        Blink,

        // extra
        Sunken,
        Dash,

        InAndOut,
    }

    /// <summary>
    /// Shared buffer for the non-allocating overlap queries in Update and
    /// Anim_InAndOut_StartAttack. It holds at most 20 hits, so colliders past that in one query are
    /// not seen, and being static it is shared by every instance of this class.
    /// </summary>
    private static Collider2D[] colliders = new Collider2D[20];

    /// <summary>
    /// Server-side busy flag: each pattern entry returns early unless this is None, and the
    /// pattern's end event or CancelCurrentAction clears it. It is not a SyncVar, so clients keep
    /// their own value.
    /// </summary>
    public EAnimation currentAction;
	/// <summary>
	/// These triggers are set on clients by the pattern RPCs and read by the matching IDLE
	/// transitions through IsTriggered; OnRpcCancelCurrentAction clears them.
	/// </summary>
	public Trigger basicAttackAnimationTrigger = new Trigger();
	public Trigger basicAttackDoubleAnimationTrigger = new Trigger();
	public Trigger headSmashAnimationTrigger = new Trigger();
	public Trigger headSmashDoubleAnimationTrigger = new Trigger();

	[Header("Pattern : BasicAttack")]
	public NewWeaponFireData basicAttackFireData;
	public NewWeaponFireData basicAttackSecondFireData;
	public NewWeaponFireData basicAttackThirdFireData;

    [Header("Pattern : HeadSmash")]
    public NewWeaponFireData headSmashFireData;
    /// <summary>
    /// Lifetime given to the arc warning that RpcHeadSmash creates.
    /// </summary>
    public float headSmashWarningTime = 0.75f;
    /// <summary>
    /// Aim point captured before each smash, so Anim_HeadSmash_Fire on every peer swings toward the
    /// same spot even if the look position moves afterwards.
    /// </summary>
    [SyncVar] public Vector2 headSmashTargetPosition = Vector2.zero;
    /// <summary>
    /// Server only: set by Anim_HeadSmash_Start and cleared by Anim_HeadSmash_End.
    /// headSmashEndDashCoroutine waits for it to rise and then fall to know that one smash
    /// animation has finished.
    /// </summary>
    private bool isRunningHeadSmashAnimation = false;
	private Coroutine headSmashCoroutine;

	[Header("Pattern : Twister")]
    [SyncVar] public bool isTwisterAnimationRunning;
    /// <summary>
    /// Collision window set by animation events on each peer; on the server it gates sword sphere
    /// spawning in Update, and the sunkenFxAnimator twister states follow it.
    /// </summary>
    public bool isTwisterCollisionActive;
	private UnitAvatar twisterTarget;

    [Header("Pattern : Twister Sword Sphere")]
    public Timer twisterSwordSphereTimer = new Timer(0.4f);
    public float twisterSwordSphereRandomRadius = 1f;
    /// <summary>
    /// Base number of spheres per Twister; one more is spawned while HardPatternActivated is true,
    /// so the default 3 becomes 4.
    /// </summary>
    public int twisterSwordSphereCount = 3;
    public GameObject swordSpherePrefab;
    /// <summary>
    /// Spheres spawned in the current Twister; Twister and CancelCurrentAction reset it to 0.
    /// </summary>
    private int currentTwisterSwordSphereCount;
    /// <summary>
    /// Server-side record of spawned spheres so SetDeadlyState can network-destroy the ones still
    /// alive.
    /// </summary>
    private List<SwordSphere> spawnedSwordSphereList = new List<SwordSphere>();


	[Header("Pattern : Sunken")]
	public Animator2D_SpriteRenderer sunkenFxAnimator;
	/// <summary>
	/// Server-side centre of the lane strike: one axis follows sunkenTarget while a follow flag is
	/// set, and the other is fixed to the area's centre.
	/// </summary>
	public Vector3 sunkenTargetPosition = Vector3.zero;
	/// <summary>
	/// Synced copy of sunkenTargetPosition in hundredths, truncated to ints: x 12.345 becomes 1234,
	/// which clients divide by 100 to place sunkenFollowWarning at 12.34.
	/// </summary>
	[SyncVar] public Vector2Int sunkenTargetPositionClientSide = Vector2Int.zero;
	/// <summary>
	/// Size of the lane strike set in Anim_Sunken_Fire: full area width by 4 for type 0, 5 by full
	/// area height for type 1.
	/// </summary>
	[SyncVar] public Vector3 sunkenSize = Vector3.zero;
	private Vector2 sunkenAreaBoundBottomLeft = Vector2.zero;
	private Vector2 sunkenAreaBoundTopRight = Vector2.zero;
	public GameObject sunkenAttackPrefab;
	public GameObject sunkenAttackWidePrefab;
	public Trigger sunkenAnimationTrigger = new Trigger();
	/// <summary>
	/// Set from the sunken type by Anim_Sunken_CreateWarning and RpcCreateSunkenWarning; on the server they make
	/// Update and Anim_Sunken_StopAim track the target along that axis until Anim_Sunken_Fire
	/// clears them.
	/// </summary>
	private bool followSunkenTargetXAxis;
	private bool followSunkenTargetYAxis;
	private UnitAvatar sunkenTarget;
	// -1 무작위 0 확정 y, 1 확정 x
	[SyncVar] public int sunkenType = -1;
	/// <summary>
	/// Server-only boxes whose positions and sizes become the fixed warnings and fixed strikes of
	/// one Sunken; Sunken replaces the list's contents each time it starts.
	/// </summary>
	private List<BoxCollider2D> sunkenAreaColliders = new List<BoxCollider2D>();
	/// <summary>
	/// Recomputed per collider in Anim_Sunken_Fire; only with sunkenType -1 does the second
	/// collider (index 1) use the wide prefab.
	/// </summary>
	private bool isWideSunken = false;

	[Header("Pattern : Dash")]
	public float dashAttackSpeed = 2f;
	public Trigger dashAnimationTrigger = new Trigger();
	public Trigger dashEndAnimationTrigger = new Trigger();
    /// <summary>
    /// The hook turns changes into dash start and end animation triggers on clients; the server
    /// sets it in DashStart and clears it when dashTimer ends or the action is cancelled.
    /// </summary>
    [SyncVar(hook = nameof(OnIsDashingChanged))] public bool isDashing;
    public bool NetworkisDashing { get => isDashing; set { bool old = isDashing; isDashing = value; if (old != value) OnIsDashingChanged(old, value); } }
	/// <summary>
	/// Length of one dash; Anim_Dash_CreateWarning also uses it to size the warning line.
	/// </summary>
	public Timer dashTimer = new Timer(1f);
    /// <summary>
    /// True between Anim_Dash_StartHide and Anim_Dash_EndHide; only then does Update move the boss
    /// and spawn dash hits. Each true period pairs StartInvulnerable with canBeTarget minus 1,
    /// which EndHide or CancelCurrentAction undoes.
    /// </summary>
    [SyncVar] public bool hideInvulnerable;

    /// <summary>
    /// Synced so clients can lay the dash warning along it.
    /// </summary>
    [SyncVar] public Vector2 dashVelocity = Vector2.zero;
	/// <summary>
	/// Set once a short ray ahead hits a tile; the dash movement then stays zero until DashStart
	/// clears it for the next dash.
	/// </summary>
	private bool isCrashWall = false;
    /// <summary>
    /// When false, the dash ends early once the next step would land within 1 unit of
    /// targetDashPosition.
    /// </summary>
    private bool ignoreTargetPosition = true;
	private Vector2 targetDashPosition = Vector2.zero;

	/// <summary>
	/// Synced value handed to each slash area through Initialize in RpcCreateSlashArea.
	/// </summary>
	[SyncVar] public int curDashIndex;
	[Header("Pattern : Dash Slash Area")]
	public GameObject[] dashSlashAreaPrefabs = new GameObject[] { };
	public float dashSlashAreaLifeTime = 3f;
	public float dashSlashAreaDamageRatio = 0.4f;
	/// <summary>
	/// Distance the boss must cover since the last slash area before the next is placed; at 1.5, a
	/// straight 6-unit dash leaves about four areas.
	/// </summary>
	public float dashSlashCreateDistance = 1.5f;
	public float dashSlashCreateRandomRadius = 2f;
	private bool onDashSlashAreaCreate = false;
	private Vector3 prevDashPosition = Vector3.zero;
	/// <summary>
	/// Shared by every melee collision spawned during one dash; DashStart and CancelCurrentAction
	/// clear it.
	/// </summary>
	private List<CombatBehaviour> dashAttackedList = new List<CombatBehaviour>();
	/// <summary>
	/// Per-target cooldown in seconds for slash area damage: SlashAreaAttack skips targets present
	/// here and adds them with 0.5, and Update counts the values down and removes a key once it
	/// reaches 0.
	/// </summary>
	private Dictionary<CombatBehaviour, float> dashSlashAreaAttackedTimerList = new Dictionary<CombatBehaviour, float>();
	/// <summary>
	/// Client-side list of slash areas made by RpcCreateSlashArea, so RpcCheckDeadlyDamage can
	/// destroy them.
	/// </summary>
	private List<LizardDemonSlashArea> dashSlashAreaList = new List<LizardDemonSlashArea>();
	/// <summary>
	/// Incremented for every slash area and passed to SafeRandomAccess in Repeat mode to choose the
	/// prefab.
	/// </summary>
	private int prevDashSlashAreaPrefabIndex = 0;

	[Header("Pattern : Dash Attack Bullet")]
	public Timer dashAttackBulletTimer = new Timer(0.1f);
	public GameObject[] dashAttackSwingFxPrefabs = new GameObject[] { };
	public GameObject[] dashAttackMeleeCollisionPrefabs = new GameObject[] { };
	/// <summary>
	/// Client-side toggle between 0 and 1 that flips the swing fx facing each call;
	/// OnIsDashingChanged resets it to 1 when a dash starts, so the first swing faces 1.
	/// </summary>
	private int dashAttackSwingFxDir = 0;

	[Header("Pattern : InAndOut")]
	public float inAndOutAttackDamageRatio = 1f;
	public float inAndOutSecondAttackDamageRatio = 0.5f;
	public UI_LizardDemonWarning inAndOutSecondAttackWarningPrefab;
	/// <summary>
	/// Length of the InAndOut charge on the server; when it elapses isInAndOutAnimationRunning is
	/// cleared, moving the FSM from INANDOUTCYCLE to INANDOUTEND.
	/// </summary>
	public Timer inAndOutCycleTimer = new Timer(2f);
	/// <summary>
	/// Delay, counted on every peer, between the first blast and the second; the second attack
	/// warning fades over this time minus 0.5 seconds.
	/// </summary>
	public Timer inAndOutSecondAttackDelayTimer = new Timer(0.5f);
	/// <summary>
	/// Damage tick interval of the second attack; its Ratio is set to 1 when checking starts.
	/// </summary>
	public Timer inAndOutSecondAttackCheckIntervalTimer = new Timer(0.2f);
	/// <summary>
	/// How long the second attack keeps ticking once checking starts.
	/// </summary>
	public Timer inAndOutSecondAttackEndTimer = new Timer(1.5f);
	/// <summary>
	/// Synced so clients can place the second attack warning box and scatter its fx over the same
	/// area.
	/// </summary>
	[SyncVar] public Vector2 inAndOutAreaBoundBottomLeft = Vector2.zero;
	[SyncVar] public Vector2 inAndOutAreaBoundTopRight = Vector2.zero;
	private bool inAndOutWarningCreated = false;
	/// <summary>
	/// Set by the server in Anim_InAndOut_StartAttack; every peer runs the delay timer while it is
	/// true, but only the server turns it into isInAndOutSecondAttackChecking.
	/// </summary>
	[SyncVar] public bool isInAndOutSecondAttackStarted;
	/// <summary>
	/// While true the server applies the outer-ring damage every check interval until the end timer
	/// elapses.
	/// </summary>
	[SyncVar] public bool isInAndOutSecondAttackChecking;
	/// <summary>
	/// Keeps InAndOutSecondAttackFxCoroutine looping on this client; the start and end RPCs and
	/// RpcCheckDeadlyDamage set it.
	/// </summary>
	public bool isInAndOutSecondAttackFxRunningClientside = false;
	[SyncVar] public bool isInAndOutAnimationRunning;

	[Header("Pattern : InAndOut Fx")]
	public GameObject inAndOutFxPrefab;
	public GameObject inAndOutAttackFxPrefab;
	/// <summary>
	/// Seconds between fx bursts in both InAndOut fx coroutines.
	/// </summary>
	public float inAndOutAttackFxTime = 0.04f;
	public Vector2 inAndOutCameraShaking = Vector2.right;
	public float inAndOutCameraShakingTime = 0.6f;
	public Timer inAndOutDistortionTimer = new Timer(0.5f);
	private Coroutine inAndOutAttackFxCoroutine;
	private Coroutine inAndOutSecondAttackFxCoroutine;
    public float randomInAndOutAttackFxStartRadius = 1f;
	public float randomInAndOutAttackFxEndRadius = 5.5f;
	public float timeLimitForInAndOutAttackFx = 0.2f;
	public int inAndOutAttackFxCountPerTick = 10;
	/// <summary>
	/// Second attack fx are only placed at least this far from the boss.
	/// </summary>
	public float randomInAndOutSecondAttackSafeAreaRadius = 3.5f;
	public int inAndOutSecondAttackFxCountPerTick = 10;

	[Header("Warnings")]
	private UI_AOEWarning basicAttackWarning;
	private UI_AOEWarning_Arc headSmashWarning;
	private UI_AOEWarning_MeleeAttackLine dashAttackWarning;
	private UI_AOEWarning_Rectangle sunkenFollowWarning;
	private List<UI_AOEWarning_Rectangle> sunkenWarningList = new List<UI_AOEWarning_Rectangle>();
	private UI_AOEWarning inAndOutWarning;
	private UI_LizardDemonWarning inAndOutSecondAttackWarning;

	private List<CombatBehaviour> sharedTarget = new List<CombatBehaviour>();

	[Header("Appear")]
	private Trigger appearTrigger = new Trigger(false);
	/// <summary>
	/// Set on each peer by EndAppear; the APPEAR to IDLE transition checks it.
	/// </summary>
	public bool IsAppeared
	{
		get;
		private set;
	}

	#endregion

	#region True Die
	[Header("True Die")]
    [SyncVar(hook = nameof(OnTrueDiePhaseChanged))] public int trueDiePhase;
    public int NetworktrueDiePhase { get => trueDiePhase; set { int old = trueDiePhase; trueDiePhase = value; if (old != value) OnTrueDiePhaseChanged(old, value); } }
    /// <summary>
    /// Fragment objects released at phase 2; each is activated and unparented so it stays in the
    /// world after the body is hidden.
    /// </summary>
    public Unit_LibraryLivingStatue_Fragment[] trueDiePartsObject = new Unit_LibraryLivingStatue_Fragment[] { };
    public StudioEventEmitter trueDieSound;
    #endregion


    #region Sound
    [Header("Sound")]
    public StudioEventEmitter inAndOutFirstAttackSound;
    public StudioEventEmitter inAndOutSecondAttackSound;
    #endregion

    #region IHardPattern Interface Methods
    /// <summary>
    /// Read by HeadSmash to pick the double animation and by Update to raise the Twister sphere
    /// limit by one.
    /// </summary>
    public bool HardPatternActivated
	{
		get;
		set;
	}
	#endregion

	#region Hard Pattern Methods
	public bool TestSunken;

	public int testIndex;
	#endregion

	#region MonoBehaviour Methods
	/// <summary>
	/// Runs in a fixed order each frame: server timers and pattern steps first, then client warning
	/// and camera updates, then the InAndOut second attack, which every peer times but only the
	/// server applies.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (isServer)
		{
			if (dashSlashAreaAttackedTimerList.Count > 0)
			{
				// Iterates over a copy of the keys because entries are changed and removed inside
				// the loop, which a live Keys enumeration does not allow.
				foreach (var behaviour in dashSlashAreaAttackedTimerList.Keys.ToList())
				{
					dashSlashAreaAttackedTimerList[behaviour] -= Time.deltaTime;
					if (dashSlashAreaAttackedTimerList[behaviour] <= 0)
					{
						dashSlashAreaAttackedTimerList.Remove(behaviour);
					}
				}
			}

			// The InAndOut warning is raised halfway through the cycle: with the 2-second timer it
			// appears at ratio 0.5, one second in, and lasts 2 * 0.5 + 0.5 = 1.5 seconds.
			if (isInAndOutAnimationRunning)
			{
				if (inAndOutCycleTimer.Update(Time.deltaTime))
				{
					isInAndOutAnimationRunning = false;
				}

				if (!inAndOutWarningCreated && inAndOutCycleTimer.Ratio >= 0.5f)
				{
					inAndOutWarningCreated = true;
					RpcCreateInAndOutWarning((inAndOutCycleTimer.time * 0.5f) + 0.5f);
				}
			}

            if (isTwisterCollisionActive)
            {
                // The limit is twisterSwordSphereCount plus one in hard mode; with the defaults,
                // spawning ends after the third (or fourth) 0.4-second tick of the collision
                // window.
                if (currentTwisterSwordSphereCount < twisterSwordSphereCount + (HardPatternActivated ? 1 : 0))
                {
                    if (twisterSwordSphereTimer.Update(Time.deltaTime))
                    {
                        // Spheres aim at a random point within twisterSwordSphereRandomRadius of
                        // the target, or of the look position when there is no target.
                        if (twisterTarget)
                        {
                            CreateSwordSphere(twisterTarget.transform.position + (Vector3)Random.insideUnitCircle * twisterSwordSphereRandomRadius);
                        }
                        else
                        {
                            CreateSwordSphere(CurrentLookingPosition + Random.insideUnitCircle * twisterSwordSphereRandomRadius);
                        }

                        currentTwisterSwordSphereCount++;
                    }

                    // Once the last sphere is out the twister ends on the server: clearing
                    // isTwisterAnimationRunning lets the FSM leave TWISTER_LOOP, currentAction is
                    // freed, steering is restored and the timer ratio is reset for the next
                    // Twister.
                    if (currentTwisterSwordSphereCount >= twisterSwordSphereCount + (HardPatternActivated ? 1 : 0))
                    {
                        Debug.Log("TwisterCollisionTimer End");
                        isTwisterAnimationRunning = false;
                        currentAction = EAnimation.None;
                        steeringSpeed = 1f;
                        Stop();

                        twisterSwordSphereTimer.Ratio = 0f;
                    }
                }
            }

			// While the target is tracked, one axis of the strike centre follows it and the synced
			// int copy is refreshed so the clients' follow warning moves too.
			if (sunkenTarget)
			{
				if (followSunkenTargetXAxis)
				{
					sunkenTargetPosition.x = sunkenTarget.transform.position.x;
					sunkenTargetPositionClientSide = new Vector2Int((int)(sunkenTargetPosition.x * 100), (int)(sunkenTargetPosition.y * 100));
				}
				if (followSunkenTargetYAxis)
				{
					sunkenTargetPosition.y = sunkenTarget.transform.position.y;
					sunkenTargetPositionClientSide = new Vector2Int((int)(sunkenTargetPosition.x * 100), (int)(sunkenTargetPosition.y * 100));
				}
			}

			// A dash ends when dashTimer elapses, either by itself or because the arrival check
			// below forced its Ratio to 1.
			if (isDashing)
			{
				if (dashTimer.Update(Time.deltaTime))
				{
					NetworkisDashing = false;
				}
				else
				{
					// Slash areas drop along the path: each time the boss has moved more than
					// dashSlashCreateDistance since the last drop, one is created on all clients
					// near the current position.
					if (onDashSlashAreaCreate)
					{
						var diff = transform.position - prevDashPosition;
						if (diff.magnitude > dashSlashCreateDistance)
						{
							RpcCreateSlashArea(prevDashSlashAreaPrefabIndex++, transform.position + (Vector3)Random.insideUnitCircle * dashSlashCreateRandomRadius);
							prevDashPosition = transform.position;
						}
					}
				}

				// Movement and hits only happen while hidden; isDashing alone only runs the timer
				// and the slash areas.
				if (hideInvulnerable)
				{
					if (transformAuthority)
					{
						var moveVector = dashVelocity * Time.deltaTime;

						// After a wall hit the step is zeroed for the rest of the dash; the ray is
						// cast 1.5 units ahead from the movement collider's offset position
						// against the tile layer.
						if (isCrashWall)
						{
							moveVector *= 0f;
						}
						else
						{
							if (Physics2D.Raycast(transform.position + (Vector3)TopdownRigidbody.MovementCollider.offset, dashVelocity.normalized, 1.5f, CombatManager.TileLayerMask))
							{
								isCrashWall = true;
							}
						}

						// movePosition only tests arrival; the actual step is still moveVector
						// along dashVelocity.
						if (!ignoreTargetPosition)
						{
							var movePosition = Vector2.MoveTowards(transform.position, targetDashPosition, dashVelocity.magnitude * Time.deltaTime);
							if ((targetDashPosition - movePosition).magnitude < 1f)
							{
								dashTimer.Ratio = 1f;
							}
						}

						TopdownRigidbody.RequestMove(moveVector);
					}

					// Every dashAttackBulletTimer tick spawns a random melee collision at the boss
					// facing along the dash, shares dashAttackedList across all hits of this dash,
					// and has clients draw a swing fx.
					if (dashAttackBulletTimer.Update(Time.deltaTime))
					{
						if (dashAttackMeleeCollisionPrefabs.Length > 0)
						{
							var dashAttackMeleeCollisionPrefab = dashAttackMeleeCollisionPrefabs[UnityEngine.Random.Range(0, dashAttackMeleeCollisionPrefabs.Length)];
							if (dashAttackMeleeCollisionPrefab)
							{
								MeleeCollision.Pool.Spawn(
									dashAttackMeleeCollisionPrefab,
									transform.position,
									false,
									EDamageFromType.DirectAttack,
									"BasicAttack",
									RequestStandardDamage(),
									25,
									1.0f,
									this,
									GetHostileFactionLayers(EDamageFromType.DirectAttack),
									0.5f,
									transform.position,
									transform.position + (Vector3)dashVelocity.normalized,
									dashAttackedList);

								RpcCreateDashAttackSwingFx(transform.position, 0.5f);
							}
						}
					}
				}
			}
		}

		// The client side only moves warnings and plays camera effects; on a host both this and
		// the server block run.
		if (isClient)
		{
			if (basicAttackWarning)
			{
				basicAttackWarning.transform.position = transform.position + Vector3.up * TopdownActor.CenterYPos;
			}

			// The host places the follow warning from the exact position, other clients from the
			// synced hundredths copy, so (1234, -560) becomes (12.34, -5.6).
			if(sunkenFollowWarning)
			{
				if (isServer)
				{
					sunkenFollowWarning.transform.position = sunkenTargetPosition;
				}
				else
				{
					Vector3 newTargetPosition = new Vector3(sunkenTargetPositionClientSide.x / 100f, sunkenTargetPositionClientSide.y / 100f, 0f);
					sunkenFollowWarning.transform.position = newTargetPosition;
				}
			}

			// Each time inAndOutDistortionTimer elapses during the charge, a weak distortion and a
			// short continuous shake play at the boss.
			if (isInAndOutAnimationRunning)
			{
				if (inAndOutDistortionTimer.Update(Time.deltaTime))
				{
					GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
					GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.125f, 0.2f, 1f);
				}
			}
		}

		// Every peer counts the delay while the flag is true, but only the server clears it and
		// opens the damage window, with the interval ratio at 1 and the end timer at 0.
		if (isInAndOutSecondAttackStarted)
		{
			if (inAndOutSecondAttackDelayTimer.Update(Time.deltaTime))
			{
				if (isServer)
				{
					isInAndOutSecondAttackStarted = false;
					isInAndOutSecondAttackChecking = true;

					inAndOutSecondAttackCheckIntervalTimer.Ratio = 1f;
					inAndOutSecondAttackEndTimer.Ratio = 0f;

					RpcInAndOutSecondAttackFxStart();
				}
			}
		}

		// Damage hits everyone in a box the size of the InAndOut area, centred on the boss, who is
		// at least 3.5 units away, so the inner circle is the safe zone: a player 2 units away
		// takes nothing, one 4 units away takes inAndOutSecondAttackDamageRatio of standard damage
		// every check interval.
		if (isInAndOutSecondAttackChecking)
		{
			if (isServer)
			{
				if (inAndOutSecondAttackCheckIntervalTimer.Update(Time.deltaTime))
				{
					var startPosition = (inAndOutAreaBoundBottomLeft + inAndOutAreaBoundTopRight) / 2f;
					var range = (inAndOutAreaBoundTopRight - inAndOutAreaBoundBottomLeft);

					int count = Physics2D.OverlapBoxNonAlloc(transform.position, range, 0f, colliders, CombatManager.Topdown1FLayerMask);
					for (int i = 0; i < count; i++)
					{
						var collider = colliders[i];
						if (collider.TryGetComponent<Hitbox>(out var hitbox))
						{
							var behaviour = hitbox.GetCombatBehaviour();
							if (behaviour)
							{
								var vec = behaviour.transform.position - transform.position;
								// HitCircle 별도 계산
								if (vec.sqrMagnitude >= 3.5f * 3.5f)
								{
									var damage = DamageInstance.GetDamage(
									this,
									"BasicAttack",
									behaviour.transform.position,
									GetHostileFactionLayers(EDamageFromType.DirectAttack),
									RequestStandardDamage() * inAndOutSecondAttackDamageRatio,
									EDamageType.Slice,
									EDamageFromType.DirectAttack,
									(behaviour.transform.position - transform.position).normalized,
									25,
									1.0f);

									behaviour.ApplyDamage(damage);
								}
							}
						}
					}
				}

				// After inAndOutSecondAttackEndTimer, 1.5 seconds by default, the damage window
				// closes and clients stop their fx loop.
				if (inAndOutSecondAttackEndTimer.Update(Time.deltaTime))
				{
					isInAndOutSecondAttackChecking = false;
					RpcInAndOutSecondAttackFxEnd();
				}
			}
		}
	}

    /// <summary>
    /// Restarts the second attack fx loop on each client with an impact shake; any running loop is
    /// stopped first so only one loop spawns fx.
    /// </summary>
    [ClientRpc]
    private void RpcInAndOutSecondAttackFxStart()
    {
		isInAndOutSecondAttackFxRunningClientside = true;

        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, inAndOutCameraShaking, inAndOutCameraShakingTime, 1f);

        if (inAndOutSecondAttackFxCoroutine != null)
        {
            StopCoroutine(inAndOutSecondAttackFxCoroutine);
        }

        inAndOutSecondAttackFxCoroutine = StartCoroutine(InAndOutSecondAttackFxCoroutine());
    }

    [ClientRpc]
	private void RpcInAndOutSecondAttackFxEnd()
	{
		isInAndOutSecondAttackFxRunningClientside = false;
	}

	/// <summary>
	/// Picks a random swing fx prefab and alternates its facing each call: with
	/// dashAttackSwingFxDir at 1 the first faces 1, the next -1, then 1 again.
	/// </summary>
	[ClientRpc]
	private void RpcCreateDashAttackSwingFx(Vector3 position, float height)
	{
		if (dashAttackSwingFxPrefabs.Length > 0)
		{
			var dashAttackSwingFxPrefab = dashAttackSwingFxPrefabs[UnityEngine.Random.Range(0, dashAttackSwingFxPrefabs.Length)];
			if (dashAttackSwingFxPrefab)
			{
				var fx = SpriteFx.Pool.Spawn(dashAttackSwingFxPrefab, position);
				fx.SetBodyYPos(height);
				fx.Direction = dashAttackSwingFxDir == 1 ? 1 : -1;

				dashAttackSwingFxDir++;
				dashAttackSwingFxDir = dashAttackSwingFxDir % 2;
			}
		}
	}

	/// <summary>
	/// Destroys every client-side slash area still present and stops the second attack fx loop, so
	/// nothing from a pattern outlives the deadly state.
	/// </summary>
	[ClientRpc]
	private void RpcCheckDeadlyDamage()
	{
		foreach (var sa in dashSlashAreaList.ToList())
		{
			if (sa != null)
			{
				Destroy(sa.gameObject);
			}
		}
		dashSlashAreaList.Clear();

		if (inAndOutSecondAttackFxCoroutine != null)
		{
			StopCoroutine(inAndOutSecondAttackFxCoroutine);
		}
		inAndOutSecondAttackFxCoroutine = null;
		isInAndOutSecondAttackFxRunningClientside = false;
	}

	#endregion

	#region FSM Transition Methods
	/// <summary>
	/// Trigger-based entries fire from Trigger flags set by the RPCs, looping states (TWISTER,
	/// INANDOUT) follow synced booleans, and each attack state returns to IDLE through an
	/// always-true entry whose last argument is true.
	/// </summary>
	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var result = base.SetAnimationTransition();

		result.Add(new FSMTransitionMetadata("IDLE", "APPEAR", new FSMTransitionCriteria(() =>
		{
			return appearTrigger.IsTriggered();
		}), false));
		// APPEAR has two exits to IDLE: one as soon as IsAppeared is set, and an always-true one
		// whose last argument is true.
		result.Add(new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() =>
		{
			return IsAppeared;
		}), false));
		result.Add(new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK", new FSMTransitionCriteria(basicAttackAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("BASICATTACK", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK_DOUBLE", new FSMTransitionCriteria(basicAttackDoubleAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("BASICATTACK_DOUBLE", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "HEADSMASH", new FSMTransitionCriteria(headSmashAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("HEADSMASH", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "HEADSMASH_DOUBLE", new FSMTransitionCriteria(headSmashDoubleAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("HEADSMASH_DOUBLE", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		// Twister follows the synced flag rather than a trigger, so the loop lasts as long as the
		// server keeps isTwisterAnimationRunning true.
		result.Add(new FSMTransitionMetadata("IDLE", "TWISTER", new FSMTransitionCriteria(() =>
		{
			return isTwisterAnimationRunning;
		}), false));
		result.Add(new FSMTransitionMetadata("TWISTER", "TWISTER_LOOP", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));
		result.Add(new FSMTransitionMetadata("TWISTER_LOOP", "TWISTER_END", new FSMTransitionCriteria(() =>
		{
			return !isTwisterAnimationRunning;
		}), false));
		result.Add(new FSMTransitionMetadata("TWISTER_END", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "SUNKEN", new FSMTransitionCriteria(sunkenAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("SUNKEN", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		result.Add(new FSMTransitionMetadata("IDLE", "DASH", new FSMTransitionCriteria(dashAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("DASH", "DASH_END", new FSMTransitionCriteria(dashEndAnimationTrigger.IsTriggered), false));
		result.Add(new FSMTransitionMetadata("DASH_END", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

		// InAndOut likewise loops while isInAndOutAnimationRunning is true, which the server keeps
		// for the length of inAndOutCycleTimer.
		result.Add(new FSMTransitionMetadata("IDLE", "INANDOUT", new FSMTransitionCriteria(() =>
		{
			return isInAndOutAnimationRunning;
		}), false));
		result.Add(new FSMTransitionMetadata("INANDOUT", "INANDOUTCYCLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));
		result.Add(new FSMTransitionMetadata("INANDOUTCYCLE", "INANDOUTEND", new FSMTransitionCriteria(() =>
		{
			return !isInAndOutAnimationRunning;
		}), false));
		result.Add(new FSMTransitionMetadata("INANDOUTEND", "IDLE", new FSMTransitionCriteria(() =>
		{
			return true;
		}), true));

        // Any positive trueDiePhase moves to TRUE_DIE from idle, airborne, falling and their dead
        // variants.
        result.Add(new FSMTransitionMetadata("IDLE", "TRUE_DIE", new FSMTransitionCriteria(() =>
		{
            return trueDiePhase > 0;
		}), false));
		result.Add(new FSMTransitionMetadata("AIRBORNE", "TRUE_DIE", new FSMTransitionCriteria(() =>
		{
            return trueDiePhase > 0;
		}), false));
		result.Add(new FSMTransitionMetadata("DEADAIRBORNE", "TRUE_DIE", new FSMTransitionCriteria(() =>
		{
            return trueDiePhase > 0;
		}), false));
		result.Add(new FSMTransitionMetadata("FALL", "TRUE_DIE", new FSMTransitionCriteria(() =>
		{
            return trueDiePhase > 0;
		}), false));
		result.Add(new FSMTransitionMetadata("DEADFALL", "TRUE_DIE", new FSMTransitionCriteria(() =>
		{
            return trueDiePhase > 0;
		}), false));
		return result;
	}

	/// <summary>
	/// Gives sunkenFxAnimator its own twister states that follow isTwisterCollisionActive, so that
	/// effect plays only during the collision window set by animation events.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		if (sunkenFxAnimator)
		{
			sunkenFxAnimator.SetTransition(new List<FSMTransitionMetadata>()
			{
				new FSMTransitionMetadata("IDLE", "TWISTER", new FSMTransitionCriteria(() =>
				{
					return isTwisterCollisionActive;
				}), false),
				new FSMTransitionMetadata("TWISTER", "TWISTER_LOOP", new FSMTransitionCriteria(() =>
				{
					return true;
				}), true),
				new FSMTransitionMetadata("TWISTER_LOOP", "TWISTER_END", new FSMTransitionCriteria(() =>
				{
					return !isTwisterCollisionActive;
				}), false),
				new FSMTransitionMetadata("TWISTER_END", "IDLE", new FSMTransitionCriteria(() =>
				{
					return true;
				}), true)
			});
		}
	}
	#endregion

	#region Status

	/// <summary>
	/// Clears what patterns leave behind: client slash areas and fx through the RPC, server-spawned
	/// sword spheres through NetworkServer.Destroy, and the second attack damage window. It calls a
	/// ClientRpc and NetworkServer, so it runs on the server.
	/// </summary>
	public void SetDeadlyState()
	{
		RpcCheckDeadlyDamage();

		foreach (var sphere in spawnedSwordSphereList)
		{
			if (sphere != null)
			{
				NetworkServer.Destroy(sphere.gameObject);
			}
		}

		spawnedSwordSphereList.Clear();

		if (isInAndOutSecondAttackChecking)
		{
			isInAndOutSecondAttackChecking = false;
		}
	}
	#endregion

	#region Combat
	/// <summary>
	/// Server-side reset of every pattern's state so a new pattern can start; the hide block
	/// mirrors Anim_Dash_EndHide so a cancelled dash's invulnerability and canBeTarget change are
	/// undone once.
	/// </summary>
	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		currentAction = EAnimation.None;

		steeringSpeed = 1f;
		isTwisterCollisionActive = false;
		ignoreTargetPosition = true;
		targetDashPosition = Vector2.zero;
		onDashSlashAreaCreate = false;
		currentTwisterSwordSphereCount = 0;

		isInAndOutAnimationRunning = false;
		isTwisterAnimationRunning = false;

		if (hideInvulnerable)
		{
			hideInvulnerable = false;
			StopInvulnerable();
			canBeTarget += 1;
		}

		isInAndOutSecondAttackStarted = false;
		isRunningHeadSmashAnimation = false;
		// Stopping the HeadSmash coroutine matters, because otherwise it would keep starting
		// dashes and smashes after the cancel.
		if (headSmashCoroutine != null)
		{
			StopCoroutine(headSmashCoroutine);
		}
		headSmashCoroutine = null;

		dashAttackedList.Clear();
		NetworkisDashing = false;
	}

	/// <summary>
	/// Client-side half of the cancel: drops every pending animation trigger so the FSM does not
	/// start a cancelled attack, stops the InAndOut fx, shows the shadow again and removes every
	/// warning.
	/// </summary>
	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();

		basicAttackAnimationTrigger.SetValue(false);
		basicAttackDoubleAnimationTrigger.SetValue(false);
		headSmashAnimationTrigger.SetValue(false);
		headSmashDoubleAnimationTrigger.SetValue(false);
		dashAnimationTrigger.SetValue(false);
		dashEndAnimationTrigger.SetValue(false);
		sunkenAnimationTrigger.SetValue(false);
		if (inAndOutAttackFxCoroutine != null)
		{
			StopCoroutine(inAndOutAttackFxCoroutine);
		}
		inAndOutAttackFxCoroutine = null;

		if (TopdownActor.Shadow)
		{
			TopdownActor.Shadow.gameObject.SetActive(true);
		}

		if (headSmashWarning)
		{
			headSmashWarning.Despawn();
			headSmashWarning = null;
		}

		if (basicAttackWarning)
		{
			basicAttackWarning.Despawn();
			basicAttackWarning = null;
		}

		if (dashAttackWarning)
		{
			dashAttackWarning.Despawn();
			dashAttackWarning = null;
		}

		if (sunkenFollowWarning)
		{
			sunkenFollowWarning.Despawn();
			sunkenFollowWarning = null;
		}

		foreach (UI_AOEWarning_Rectangle warningRect in sunkenWarningList)
		{
			if (warningRect != null)
			{
				warningRect.Despawn();
			}
		}
		sunkenWarningList.Clear();

		if (inAndOutWarning)
		{
			inAndOutWarning.Despawn();
			inAndOutWarning = null;
		}

		if (inAndOutSecondAttackWarning)
		{
			Destroy(inAndOutSecondAttackWarning.gameObject);
			inAndOutSecondAttackWarning = null;
		}
	}
	#endregion

	#region Methods : Pattern BasicAttack

	/// <summary>
	/// Server entry for the melee combo: claims currentAction, stops steering and tells clients
	/// which trigger to set; the warning, fire and end events below then come from the animation.
	/// </summary>
	public void BasicAttack(bool doubleAttack = false)
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		sharedTarget.Clear();

		if (doubleAttack)
		{
			currentAction = EAnimation.BasicAttackDouble;
		}
		else
		{
			currentAction = EAnimation.BasicAttack;
		}

		RpcBasicAttack(doubleAttack);
		steeringSpeed = 0f;
	}

	[ClientRpc]
	private void RpcBasicAttack(bool doubleAttack)
	{
		if (doubleAttack)
		{
			basicAttackDoubleAnimationTrigger.SetValue(true);
		}
		else
		{
			basicAttackAnimationTrigger.SetValue(true);
		}
	}

	/// <summary>
	/// Fire events run on every peer: the server applies the hit toward CurrentLookingPosition, and
	/// clients shake the camera and draw the swing at that angle.
	/// </summary>
	public void Anim_BasicAttack_Fire()
	{
		var vec = CurrentLookingPosition - (Vector2)transform.position;

		if (isServer)
		{
			basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0.5f, null, null, 1.0f);
		}

		if (isClient)
		{
			if (GameCamera.Instance)
				GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.125f, 0.12f, 1f);

			basicAttackFireData.CreateSwingFx(false, transform, transform.position, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(vec)), 1f, -1, TopdownActor.CenterYPos);
		}
	}

	public void Anim_BasicAttack_FireSecond()
	{
		var vec = CurrentLookingPosition - (Vector2)transform.position;

		if (isServer)
		{
			basicAttackSecondFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0.5f, null, null, 1.0f);
		}

		if (isClient)
		{
			if (GameCamera.Instance)
				GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.125f, 0.12f, 1f);

			basicAttackSecondFireData.CreateSwingFx(false, transform, transform.position, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(vec)), 1f, -1, TopdownActor.CenterYPos);
		}
	}

	/// <summary>
	/// Same as the first two swings but without a camera shake.
	/// </summary>
	public void Anim_BasicAttack_FireThird()
	{
		var vec = CurrentLookingPosition - (Vector2)transform.position;

		if (isServer)
		{
			basicAttackThirdFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0.5f, null, null, 1.0f);
		}

		if (isClient)
		{
			basicAttackThirdFireData.CreateSwingFx(false, transform, transform.position, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(vec)), 1f, -1, TopdownActor.CenterYPos);
		}
	}

	/// <summary>
	/// Each swing's warning uses its matching fire data; the string picks the circle's custom size
	/// mode and the number is the warning's time.
	/// </summary>
	public void Anim_BasicAttack_Warning()
	{
		CreateMeleeAttackWarning(basicAttackFireData, "112x112", 0.2f);
	}

	public void Anim_BasicAttack_WarningSecond()
	{
		CreateMeleeAttackWarning(basicAttackSecondFireData, "180x180", 0.2f);
	}

	public void Anim_BasicAttack_WarningThird()
	{
		CreateMeleeAttackWarning(basicAttackThirdFireData, "180x180", 0.5f);
	}

	/// <summary>
	/// Frees the boss for the next pattern on the server and restores full steering.
	/// </summary>
	public void Anim_BasicAttack_End()
	{
		if (isServer)
		{
			currentAction = EAnimation.None;
			steeringSpeed = 1f;
		}
	}

	/// <summary>
	/// Replaces this client's basic attack warning with a circle at the boss, raised by CenterYPos
	/// and set to the given custom size mode; Update keeps it following the boss each frame.
	/// </summary>
	public void CreateMeleeAttackWarning(NewWeaponFireData fireData, string size, float time)
	{
		if (isClient)
		{
			if (basicAttackWarning)
			{
				basicAttackWarning.Despawn();
				basicAttackWarning = null;
			}

			var vec = CurrentLookingPosition - (Vector2)transform.position;

			// Warnings show when there is no CombatManager or it allows warnings for this unit.
			if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
			{
				var vector = new Vector2(0f, fireData.CalculateAttackDashDistance());
				var angle = BratavexUtility.GetAngleFromVector(vec);
				var size2 = fireData.GetProjectileSize(angle);
				// Px To Size
				vector.x += size2.x;
				vector.y += size2.y * 0.5f;
				basicAttackWarning = AOEWarningFactory.CreateAoe_Circle(transform.position, transform.position + Vector3.up * TopdownActor.CenterYPos, AOEWarningFactory.HostileWarningColor, 0.0f, time);

				if(basicAttackWarning is UI_AOEWarning_Circle circle)
				{
					circle.SetCustomMode(size);
				}
			}
		}
	}
	#endregion

	#region Methods : Pattern HeadSmash
    /// <summary>
    /// Server entry: picks the double animation in hard mode and hands the sequence to
    /// headSmashEndDashCoroutine, keeping its handle so CancelCurrentAction can stop it.
    /// </summary>
    public void HeadSmash()
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		sharedTarget.Clear();

		if (HardPatternActivated)
		{
			currentAction = EAnimation.HeadSmash_Double;
		}
		else
		{
			currentAction = EAnimation.HeadSmash;
		}


		steeringSpeed = 0;

        headSmashCoroutine = StartCoroutine(headSmashEndDashCoroutine());

    }

    /// <summary>
    /// Server sequence of one smash, then two rounds of dash plus smash, three smashes in all. Each
    /// smash is sent by RpcHeadSmash and awaited through isRunningHeadSmashAnimation rising and
    /// falling; each dash is awaited through isDashing rising and falling. After each dash the aim
    /// is forced to AimedPosition and, 0.3 seconds later, the look position is captured as the next
    /// target. currentAction is freed only after the last smash.
    /// </summary>
    IEnumerator headSmashEndDashCoroutine()
	{
		const int headSmashDoubleAttackCount = 2;
		int attackCount = headSmashDoubleAttackCount;

        headSmashTargetPosition = CurrentLookingPosition;
        RpcHeadSmash(currentAction == EAnimation.HeadSmash_Double, headSmashTargetPosition);

        yield return new WaitUntil(() => isRunningHeadSmashAnimation);
        yield return new WaitWhile(() => isRunningHeadSmashAnimation);

        while (attackCount > 0)
		{
            // DashStart is called directly because currentAction is already a HeadSmash value,
            // which would make Dash return early.
            DashStart(CurrentLookingPosition);
			yield return new WaitUntil(() => isDashing);
            yield return new WaitWhile(() => isDashing);

            ForceAimToPosition(AimedPosition);
			yield return new WaitForSeconds(0.3f);

            headSmashTargetPosition = CurrentLookingPosition;
            RpcHeadSmash(currentAction == EAnimation.HeadSmash_Double, headSmashTargetPosition);

            yield return new WaitUntil(() => isRunningHeadSmashAnimation);
            yield return new WaitWhile(() => isRunningHeadSmashAnimation);

            attackCount--;
        }

        currentAction = EAnimation.None;
    }

    /// <summary>
    /// Sets the smash trigger on each client and replaces its arc warning; the arc only appears
    /// when headSmashFireData is a bullet spread weapon, whose spread angle sets the arc width.
    /// Errors while building the warning are logged instead of thrown.
    /// </summary>
    [ClientRpc]
    private void RpcHeadSmash(bool doubleAttack, Vector3 targetPosition)
	{
        if (doubleAttack)
        {
            headSmashDoubleAnimationTrigger.SetValue(true);
        }
        else
        {
            headSmashAnimationTrigger.SetValue(true);
        }

        if (headSmashWarning)
        {
            headSmashWarning.Despawn();
            headSmashWarning = null;
        }

        try
        {
            if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                var spreadWeapon = headSmashFireData as NewWeaponFireData_BulletSpread;
                if (spreadWeapon != null)
                {
                    float spreadAngle = spreadWeapon.spreadAngle;
                    var warning = AOEWarningFactory.CreateAoe_Arc(transform.position, targetPosition, spreadAngle, AOEWarningFactory.HostileWarningColor, headSmashWarningTime);
                    headSmashWarning = warning;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
	}
	/// <summary>
	/// Animation event marking the smash as running on the server, which ends the coroutine's first
	/// wait.
	/// </summary>
	[AnimatorEvent]
	public void Anim_HeadSmash_Start()
	{
		if (isServer)
		{
			isRunningHeadSmashAnimation = true;
		}
	}

	/// <summary>
	/// Uses the synced headSmashTargetPosition rather than the live look position, so hit and swing
	/// match the warning on every peer.
	/// </summary>
	public void Anim_HeadSmash_Fire()
	{
		var vec = headSmashTargetPosition - (Vector2)transform.position;

        if(isServer)
		{
			var result = new List<CombatBehaviour>();
			headSmashFireData.CreateAttack(
				EDamageFromType.DirectAttack,
				RequestStandardDamage(),
				"HeadSmash",
				false,
				this,
				transform.position,
				headSmashTargetPosition,
				0.5f,
				null,
				result,
				1.0f);
		}

		if (isClient)
		{
			if (GameCamera.Instance)
				GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.08f, 0.1f, 1f);

			headSmashFireData.CreateSwingFx(false, transform, transform.position, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(vec)), 1f);
		}
	}

	/// <summary>
	/// Ends one smash on the server; steering is restored here, but currentAction stays set until
	/// the coroutine finishes.
	/// </summary>
	public void Anim_HeadSmash_End()
	{
		if (isServer)
		{
			isRunningHeadSmashAnimation = false;
			steeringSpeed = 1f;
		}
	}
	#endregion

	#region Methods : Pattern Twister
	/// <summary>
	/// Server entry: the boss keeps half steering while spinning, and the synced
	/// isTwisterAnimationRunning starts the animation on all peers; spheres come later from Update
	/// once the collision window opens.
	/// </summary>
	public void Twister(UnitAvatar target)
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		currentAction = EAnimation.Twister;
		steeringSpeed = 0.5f;
		isTwisterAnimationRunning = true;
		twisterTarget = target;
		currentTwisterSwordSphereCount = 0;
    }

	/// <summary>
	/// Animation event opening the collision window; on the server it also sets the sphere timer's
	/// Ratio to 1 before Update starts spawning.
	/// </summary>
	public void Anim_Twister_StartCollision()
	{
		isTwisterCollisionActive = true;
        if (isServer)
        {
            twisterSwordSphereTimer.Ratio = 1f;
        }
    }

	/// <summary>
	/// Closing the window stops further sphere spawning in Update and ends the sunkenFxAnimator
	/// twister loop.
	/// </summary>
	public void Anim_Twister_EndCollision()
	{
		isTwisterCollisionActive = false;
	}
	#endregion

	#region Methods : Sworld Sphere
	/// <summary>
	/// Server only: instantiates a sphere at the boss, initialises it toward targetPosition before
	/// NetworkServer.Spawn, and records it for SetDeadlyState.
	/// </summary>
	private void CreateSwordSphere(Vector3 targetPosition)
	{
		if (isServer)
		{
			var fx = Instantiate(swordSpherePrefab, transform.position, Quaternion.identity);
			var swordSphere = fx.GetComponent<SwordSphere>();

			swordSphere.Initialize(this, targetPosition);

			NetworkServer.Spawn(fx);
            spawnedSwordSphereList.Add(swordSphere);
        }
	}
	#endregion

	#region Methods : Sunken
	/// <summary>
	/// Server entry storing area bounds, fixed strike boxes, lane type and target. Type 0 adds a
	/// horizontal band that tracks the target's y, type 1 a vertical band that tracks its x, and -1
	/// has no band and uses the wide prefab for the second fixed box.
	/// </summary>
	public void Sunken(Vector2 areaBoundBottomLeft, Vector2 areaBoundTopRight, int sunkenType, BoxCollider2D[] colliders, UnitAvatar target)
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		sunkenAreaBoundBottomLeft = areaBoundBottomLeft;
		sunkenAreaBoundTopRight = areaBoundTopRight;

		sunkenTarget = target;

		sunkenAreaColliders.Clear();
		// AddRange copies the caller's array elements, so later changes to that array do not
		// affect this Sunken.
		sunkenAreaColliders.AddRange(colliders);

		this.sunkenType = sunkenType;

		currentAction = EAnimation.Sunken;
		steeringSpeed = 0f;

		RpcSunken();
	}

	[ClientRpc]
	private void RpcSunken()
	{
        sunkenAnimationTrigger.SetValue(true);
    }

	/// <summary>
	/// The server picks the band's starting centre, so type 0 over x from 10 to 30 puts x at 20 and
	/// y at the target's y (0 without a target), then sends every fixed box's position and size
	/// plus the band to clients.
	/// </summary>
	public void Anim_Sunken_CreateWarning()
	{
		if (isServer)
		{
			if (sunkenType != -1)
			{
				switch (sunkenType)
				{
					case 0:
						sunkenTargetPosition.x = ((sunkenAreaBoundTopRight.x + sunkenAreaBoundBottomLeft.x) / 2f);
						sunkenTargetPosition.y = sunkenTarget != null ? sunkenTarget.transform.position.y : 0f;
						followSunkenTargetXAxis = false;
						followSunkenTargetYAxis = true;
						break;

					case 1:
						sunkenTargetPosition.x = sunkenTarget != null ? sunkenTarget.transform.position.x : 0f;
						sunkenTargetPosition.y = ((sunkenAreaBoundTopRight.y + sunkenAreaBoundBottomLeft.y) / 2f);
						followSunkenTargetXAxis = true;
						followSunkenTargetYAxis = false;
						break;
				}
			}
			RpcCreateSunkenWarning(sunkenAreaColliders.Select(c => c.transform.position).ToArray(), sunkenAreaColliders.Select(c => c.size).ToArray(), sunkenType, sunkenAreaBoundBottomLeft, sunkenAreaBoundTopRight, sunkenTargetPosition);
		}
	}

	/// <summary>
	/// Client side: clears earlier sunken warnings, draws a 0.9-second rectangle per fixed box
	/// (positions and sizes are indexed together, so they need equal lengths), and for types 0 and
	/// 1 a band rectangle whose position Update keeps moving. It also sets the follow flags on this
	/// peer.
	/// </summary>
	[ClientRpc]
	private void RpcCreateSunkenWarning(Vector3[] positions, Vector2[] sizes, int type, Vector2 areaBoundBottomLeft, Vector2 areaBoundTopRight, Vector2 followWarningPosition)
	{
		if (sunkenFollowWarning)
		{
			sunkenFollowWarning.Despawn();
			sunkenFollowWarning = null;
		}

		foreach (UI_AOEWarning_Rectangle warningRect in sunkenWarningList)
		{
			if (warningRect != null)
			{
				warningRect.Despawn();
			}
		}
		sunkenWarningList.Clear();

		if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			try
			{
				for (int i = 0; i < positions.Length; i++)
				{
					Vector3 position = positions[i];
					Vector2 size = sizes[i];

					var warning = AOEWarningFactory.CreateAoe_Rectangle(position, position, AOEWarningFactory.HostileWarningColor, size, 0.9f);
					sunkenWarningList.Add(warning);
				}

				Vector2 areaSize = new Vector2(0.0f, 0.0f);
				switch (type)
				{
					case 0:
						areaSize.x = areaBoundTopRight.x - areaBoundBottomLeft.x;
						areaSize.y = 4;
						followSunkenTargetXAxis = false;
						followSunkenTargetYAxis = true;
						break;

					case 1:
						areaSize.x = 5;
						areaSize.y = areaBoundTopRight.y - areaBoundBottomLeft.y;
						followSunkenTargetXAxis = true;
						followSunkenTargetYAxis = false;
						break;
				}

				if (type != -1)
				{
					sunkenFollowWarning = AOEWarningFactory.CreateAoe_Rectangle(followWarningPosition, followWarningPosition, AOEWarningFactory.HostileWarningColor, areaSize, 0.9f);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
	}

	/// <summary>
	/// Takes one last reading of the target on the followed axis, then drops the target so Update
	/// stops tracking and the band stays where the strike will land.
	/// </summary>
	public void Anim_Sunken_StopAim()
	{
		if (isServer)
		{
			if (sunkenTarget)
			{
				if (followSunkenTargetXAxis)
				{
					sunkenTargetPosition.x = sunkenTarget.transform.position.x;
				}
				if (followSunkenTargetYAxis)
				{
					sunkenTargetPosition.y = sunkenTarget.transform.position.y;
				}
			}
			sunkenTarget = null;
		}
	}

	/// <summary>
	/// Spawns one strike per fixed box, then for types 0 and 1 a band strike at the frozen
	/// position, with the axis that was not followed set back to the area centre and both follow
	/// flags cleared.
	/// </summary>
	public void Anim_Sunken_Fire()
	{
		if (isServer)
		{
			for (int i = 0; i < sunkenAreaColliders.Count; i++)
			{
                isWideSunken = false;
				if (sunkenType == -1)
				{
					isWideSunken = (i == 1);
				}
				CreateSunkenAttack(sunkenAreaColliders[i].transform.position, sunkenAreaColliders[i].size, isWideSunken);
			}

			if (sunkenType != -1)
			{
				switch (sunkenType)
				{
					case 0:
						// Area x from 10 to 30 gives a 20 by 4 band centred at x 20.
						sunkenSize = new Vector2(sunkenAreaBoundTopRight.x - sunkenAreaBoundBottomLeft.x, 4f);
						sunkenTargetPosition.x = ((sunkenAreaBoundTopRight.x + sunkenAreaBoundBottomLeft.x) / 2f);
						followSunkenTargetXAxis = false;
						followSunkenTargetYAxis = false;
						break;

					case 1:
						sunkenSize = new Vector2(5, sunkenAreaBoundTopRight.y - sunkenAreaBoundBottomLeft.y);
						sunkenTargetPosition.y = ((sunkenAreaBoundTopRight.y + sunkenAreaBoundBottomLeft.y) / 2f);
						followSunkenTargetXAxis = false;
						followSunkenTargetYAxis = false;
						break;

				}

				CreateSunkenAttack(sunkenTargetPosition, sunkenSize, false);
			}
		}
	}

	/// <summary>
	/// Sets the explosion's owner, hostile factions, standard damage and size before
	/// NetworkServer.Spawn; the caller's flag alone picks the wide prefab.
	/// </summary>
	private void CreateSunkenAttack(Vector3 position, Vector2 size, bool isWide)
	{
		var attack = Instantiate(isWide ? sunkenAttackWidePrefab : sunkenAttackPrefab, position, Quaternion.identity);
		var explosion = attack.GetComponent<WideAreaExplosion>();
		explosion.owner = this;
		explosion.attackFaction = GetHostileFactionLayers(EDamageFromType.DirectAttack);
		explosion.damage = RequestStandardDamage();
		explosion.size = size;

		NetworkServer.Spawn(attack);
	}

	public void Anim_Sunken_End()
	{
		if (isServer)
		{
			currentAction = EAnimation.None;
			steeringSpeed = 1f;
		}
	}

	#endregion

	#region Methods : Dash
	/// <summary>
	/// Standalone dash pattern: claims currentAction as Dash so Anim_Dash_End can free it, while
	/// other patterns call DashStart directly.
	/// </summary>
	public void Dash(Vector2 targetPosition, bool onDashSlashAreaCreate = false, bool ignoreTargetPosition = true)
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		currentAction = EAnimation.Dash;

		DashStart(targetPosition, onDashSlashAreaCreate, ignoreTargetPosition);
	}

    /// <summary>
    /// Server start of one dash; does nothing while a dash runs. Velocity is the unit direction to
    /// targetPosition times dashAttackSpeed, so a target 6 units right at speed 2 gives (2, 0), and
    /// a target at the boss's own position gives zero. Setting isDashing starts the client dash
    /// animation through its hook.
    /// </summary>
    public void DashStart(Vector2 targetPosition, bool onDashSlashAreaCreate = false, bool ignoreTargetPosition = true)
    {
		if (isDashing)
			return;

		dashTimer.Ratio = 0f;
		steeringSpeed = 0f;

		NetworkisDashing = true;
        isCrashWall = false;

        prevDashPosition = transform.position;

        // A fresh System.Random seeded with RandomID is created on each call, so curDashIndex is
        // its first value for that seed.
        var random = new System.Random(RandomID);
        curDashIndex = random.Next();

        var dir = targetPosition - (Vector2)transform.position;
        dashVelocity = dir.normalized * dashAttackSpeed;

        this.ignoreTargetPosition = ignoreTargetPosition;
        targetDashPosition = targetPosition;
        this.onDashSlashAreaCreate = onDashSlashAreaCreate;

        dashAttackedList.Clear();
    }

    /// <summary>
    /// Draws a line warning along dashVelocity, as wide as the first melee collision prefab's
    /// capsule and half of speed times dash time long: 2 * 1 * 0.5 = 1 unit with the defaults.
    /// </summary>
    public void Anim_Dash_CreateWarning()
	{ 
		if (dashAttackWarning)
		{
			dashAttackWarning.Despawn();
			dashAttackWarning = null;
		}

		if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			var dir = dashVelocity.normalized;
			var meleeCollisionSize = dashAttackMeleeCollisionPrefabs[0].GetComponent<MeleeCollision_Capsule>().size;
			var size = new Vector2(meleeCollisionSize.x, dashAttackSpeed * dashTimer.time * 0.5f);
			dashAttackWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, size, dir.GetAngle(), 0.65f, 0.2f, AOEWarningFactory.HostileWarningColor);
		}
	}

	/// <summary>
	/// Starts the hidden part of the dash: on the server, invulnerability and canBeTarget minus 1
	/// apply once thanks to the hideInvulnerable check, and setting hideInvulnerable enables
	/// movement and hits in Update; clients hide the shadow.
	/// </summary>
	public void Anim_Dash_StartHide()
	{
		if (isServer)
		{
			if (hideInvulnerable == false)
			{
				hideInvulnerable = true;
				StartInvulnerable();
				canBeTarget -= 1;
			}
		}

		if (isClient)
		{
			if (TopdownActor.Shadow)
			{
				TopdownActor.Shadow.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Undoes StartHide once; CancelCurrentAction does the same server steps if the dash is cut
	/// short.
	/// </summary>
	public void Anim_Dash_EndHide()
	{
		if (isServer)
		{
			if (hideInvulnerable == true)
			{
				hideInvulnerable = false;
				StopInvulnerable();
				canBeTarget += 1;
			}
		}
		if (isClient)
		{
			if (TopdownActor.Shadow)
			{
				TopdownActor.Shadow.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Clears currentAction only when it is Dash, so a dash inside HeadSmash leaves the smash
	/// sequence in charge.
	/// </summary>
	public void Anim_Dash_End()
	{
		if (isServer)
		{
			if(currentAction == EAnimation.Dash)
			{
				currentAction = EAnimation.None;
			}
			steeringSpeed = 1f;
		}
	}
	#endregion

	#region Methods : Dash Slash Area
	/// <summary>
	/// Turns isDashing changes into the DASH and DASH_END triggers; the end trigger is cleared at
	/// start because DASH moves to DASH_END whenever it is set.
	/// </summary>
	private void OnIsDashingChanged(bool oldValue, bool newValue)
	{
		if (isClient)
		{
			if (newValue)
			{
				dashAnimationTrigger.SetValue(true);
				dashEndAnimationTrigger.SetValue(false);
				dashAttackSwingFxDir = 1;
			}
			else
			{
				dashEndAnimationTrigger.SetValue(true);
			}
		}
	}

	/// <summary>
	/// Every client instantiates the area itself from the same prefab index and position, passes
	/// isServer to Initialize, and keeps it in dashSlashAreaList for cleanup.
	/// </summary>
	[ClientRpc]
	public void RpcCreateSlashArea(int prefabIndex, Vector3 position)
	{
		var area = Instantiate(dashSlashAreaPrefabs.SafeRandomAccess(prefabIndex, ArrayExtensions.ERandomAccessType.Repeat), position, Quaternion.identity);
		var script = area.GetComponent<LizardDemonSlashArea>();
		script.Initialize(this, curDashIndex, dashSlashAreaLifeTime, isServer);

		dashSlashAreaList.Add(script);
	}

	/// <summary>
	/// Server damage entry for slash areas: a target takes dashSlashAreaDamageRatio of standard
	/// damage, 0.4 by default, and is then ignored by all areas for 0.5 seconds through
	/// dashSlashAreaAttackedTimerList. The direction passed points from the slash position to the
	/// target.
	/// </summary>
	public void SlashAreaAttack(int dashAttackIndex, Vector2 slashPosition, CombatBehaviour target)
	{
		if (isServer && target)
		{
			if (dashSlashAreaAttackedTimerList.ContainsKey(target))
			{
				return;
			}

			var damage = DamageInstance.GetDamage(
				this,
				"DashSlashArea",
				slashPosition,
				GetHostileFactionLayers(EDamageFromType.DirectAttack),
				RequestStandardDamage() * dashSlashAreaDamageRatio,
				EDamageType.Slice,
				EDamageFromType.DirectAttack,
				((Vector2)target.transform.position - slashPosition).normalized,
				25,
				1.0f);

			target.ApplyDamage(damage);

			dashSlashAreaAttackedTimerList[target] = 0.5f;
		}
	}
	#endregion

	#region Methods : InAndOut
	/// <summary>
	/// Server entry: stores the area bounds on all peers, and the synced isInAndOutAnimationRunning
	/// starts the INANDOUT states; Update ends it after inAndOutCycleTimer and raises the warning
	/// halfway.
	/// </summary>
	public void InAndOut(Vector2 areaBoundBottomLeft, Vector2 areaBoundTopRight)
	{
		if (currentAction != EAnimation.None)
		{
			return;
		}

		inAndOutAreaBoundBottomLeft = areaBoundBottomLeft;
		inAndOutAreaBoundTopRight = areaBoundTopRight;

		currentAction = EAnimation.InAndOut;
		steeringSpeed = 0f;
		isInAndOutAnimationRunning = true;
		inAndOutWarningCreated = false;

		inAndOutCycleTimer.Ratio = 0f;
	}
	/// <summary>
	/// First blast, run on every peer from the animation: clients play a shake, an fx burst and a
	/// second attack warning box that fades over the delay minus 0.5 (0 seconds with the defaults),
	/// and the server damages everything within 5.25 units and arms the second attack.
	/// </summary>
	public void Anim_InAndOut_StartAttack()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, inAndOutCameraShaking, inAndOutCameraShakingTime, 1f);

		if (inAndOutFxPrefab != null)
		{
			SpriteFx.Pool.Spawn(inAndOutFxPrefab, transform.position);
		}

		if (inAndOutAttackFxCoroutine != null)
		{
			StopCoroutine(inAndOutAttackFxCoroutine);
		}
		inAndOutAttackFxCoroutine = StartCoroutine(InAndOutAttackFxCoroutine());

		if (inAndOutSecondAttackWarning)
		{
			Destroy(inAndOutSecondAttackWarning.gameObject);
			inAndOutSecondAttackWarning = null;
		}

		if (CombatManager.Instance != null && CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			var uiRoot = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.GroundWorld);
			if (uiRoot != null)
			{
				inAndOutSecondAttackWarning = Instantiate(inAndOutSecondAttackWarningPrefab, transform.position, Quaternion.identity, uiRoot.transform);
				inAndOutSecondAttackWarning.SetFadeTime(inAndOutSecondAttackDelayTimer.time - 0.5f);
				inAndOutSecondAttackWarning.SetColor(AOEWarningFactory.HostileWarningColor);
				// The box sits at the area centre, given relative to the boss because the warning
				// is spawned at the boss.
				Vector2 localPos = ((inAndOutAreaBoundBottomLeft + inAndOutAreaBoundTopRight) / 2f) - (Vector2)transform.position;
				inAndOutSecondAttackWarning.SetBoxPosition(localPos);
			}
		}

		// Reset on every peer so each counts the second attack delay from this event.
		inAndOutSecondAttackDelayTimer.Ratio = 0f;

		if (isServer)
		{
			// Every hitbox overlapping a 5.25-unit circle around the boss is hit, up to the 20
			// entries the shared buffer holds.
			var count = Physics2D.OverlapCircleNonAlloc(transform.position, 5.25f, colliders, CombatManager.Topdown1FLayerMask);
			for (int i = 0; i < count; i++)
			{
				var collider = colliders[i];
				if (collider.TryGetComponent<Hitbox>(out var hitbox))
				{
					var behaviour = hitbox.GetCombatBehaviour();
					if (behaviour)
					{
						var damage = DamageInstance.GetDamage(
						this,
						"BasicAttack",
						behaviour.transform.position,
						GetHostileFactionLayers(EDamageFromType.DirectAttack),
						RequestStandardDamage() * inAndOutAttackDamageRatio,
						EDamageType.Slice,
						EDamageFromType.DirectAttack,
						(behaviour.transform.position - transform.position).normalized,
						25,
						1.0f);

						behaviour.ApplyDamage(damage);
					}
				}
			}

			isInAndOutSecondAttackStarted = true;
		}
	}

	public void Anim_InAndOut_End()
	{
		if (isServer)
		{
			currentAction = EAnimation.None;
			steeringSpeed = 1f;
		}
	}

	/// <summary>
	/// Client circle warning at the boss for the given time, shown only when a CombatManager exists
	/// and allows it.
	/// </summary>
	[ClientRpc]
	private void RpcCreateInAndOutWarning(float time)
	{
		if (inAndOutWarning)
		{
			inAndOutWarning.Despawn();
			inAndOutWarning = null;
		}

		if (CombatManager.Instance != null && CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			inAndOutWarning = AOEWarningFactory.CreateAoe_Circle(transform.position, transform.position, AOEWarningFactory.HostileWarningColor, 1f, time);

			if (inAndOutWarning.TryGetComponent<UI_AOEWarning_Circle>(out var circle))
			{
				circle.SetCustomMode("180x180");
			}
		}
	}

	/// <summary>
	/// Precomputes points on a spiral turned by 137.508 per point, widening from the start radius
	/// to the end radius, then each tick spawns fx at inAndOutAttackFxCountPerTick random unused
	/// points. With the defaults, (int)(0.2 / 0.04) = 5 ticks times 10 gives 50 points, each used
	/// once before the time limit.
	/// </summary>
	private IEnumerator InAndOutAttackFxCoroutine()
	{
		float timer = 0f;
		int maxFxCount = (int)(timeLimitForInAndOutAttackFx / inAndOutAttackFxTime) * inAndOutAttackFxCountPerTick;

		List<Vector2> fxPointList = new List<Vector2>();

		float angle = 0f;
		float randomAngleOffset = 137.508f;
		float startRadius = randomInAndOutAttackFxStartRadius;
		float endRadius = randomInAndOutAttackFxEndRadius;
		float radius = startRadius;

		for (int i = 0; i < maxFxCount; i++)
		{
			Vector3 point = this.transform.position + (Vector3)BratavexUtility.GetVector2FromAngle(angle) * radius;
			fxPointList.Add(point);

			angle += randomAngleOffset;
			// The radius for the next point is the lerp at i / maxFxCount, so point 25 of 50 sits
			// about halfway between the radii.
			radius = Mathf.Lerp(startRadius, endRadius, (float)i / maxFxCount);
		}

		while (timer < timeLimitForInAndOutAttackFx)
		{
			for (int i = 0; i < inAndOutAttackFxCountPerTick; i++)
			{
				if (fxPointList.Count > 0)
				{
					int selectedIndex = UnityEngine.Random.Range(0, fxPointList.Count);
					Vector2 selectedPoint = fxPointList[selectedIndex];

					SpriteFx.Pool.Spawn(inAndOutAttackFxPrefab, selectedPoint);

					fxPointList.RemoveAt(selectedIndex);
				}
			}

			yield return new WaitForSeconds(inAndOutAttackFxTime);
			timer += inAndOutAttackFxTime;
		}
	}

	/// <summary>
	/// Runs on each client until the end RPC clears the flag, each tick placing
	/// inAndOutSecondAttackFxCountPerTick fx. Points are picked at random in the InAndOut box and
	/// kept only when at least safeAreaRadius from the boss.
	/// </summary>
	private IEnumerator InAndOutSecondAttackFxCoroutine()
	{
		if (inAndOutSecondAttackSound != null)
		{
			inAndOutSecondAttackSound.Play();
		}

		Vector2 areaLB = inAndOutAreaBoundBottomLeft;
		Vector2 areaRT = inAndOutAreaBoundTopRight;
		float safeAreaRadius = randomInAndOutSecondAttackSafeAreaRadius;

		while (isInAndOutSecondAttackFxRunningClientside)
		{
			for (int i = 0; i < inAndOutSecondAttackFxCountPerTick; i++)
			{
				Vector2 vfxPosition = Vector2.zero;
				bool found = false;
				int errorCount = 0;

				do
				{
					Vector2 selectedPoint = new Vector2(UnityEngine.Random.Range(areaLB.x, areaRT.x), UnityEngine.Random.Range(areaLB.y, areaRT.y));
					if ((selectedPoint - (Vector2)this.transform.position).sqrMagnitude >= safeAreaRadius * safeAreaRadius)
					{
						vfxPosition = selectedPoint;
						found = true;
						break;
					}
					errorCount++;
				}
				while (errorCount <= 100);

				if (!found)
				{
					Debug.LogError("InAndOutSecondAttackFxCoroutine Error");
					continue;
				}

				SpriteFx.Pool.Spawn(inAndOutAttackFxPrefab, vfxPosition);
			}

			yield return new WaitForSeconds(inAndOutAttackFxTime);
		}
	}
	#endregion

	#region Methods : Appear
	/// <summary>
	/// Server lifts the boss 20 units with no gravity and no shadow until SetGround restores
	/// gravity and height.
	/// </summary>
	public void ReadyAppear()
	{
		if (isServer)
		{
            TopdownRigidbody.SetGravityScale(0f);
            TopdownRigidbody.YPosition = 20f;
            TopdownActor.SetActiveShadow(false);
        }
	}

	/// <summary>
	/// Server asks all clients to set appearTrigger, which moves the FSM from IDLE to APPEAR.
	/// </summary>
	public void Appear()
	{
		if (isServer)
		{
			RpcAppearTrigger();
		}
	}

	/// <summary>
	/// Server restores gravity scale 1 and height 0 after the entrance.
	/// </summary>
	public void SetGround()
	{
		if (isServer)
		{
            TopdownRigidbody.SetGravityScale(1f);
            TopdownRigidbody.YPosition = 0f;
        }
    }

	[ClientRpc]
	public void RpcAppearTrigger()
	{
		appearTrigger.SetValue(true);
	}

	/// <summary>
	/// Skips the entrance: clients restore the shadow and mark the boss appeared, and height and
	/// gravity are reset here.
	/// </summary>
	public void SkipAppear()
	{
		RpcSkipAppear();

		TopdownRigidbody.SetGravityScale(1f);
		TopdownRigidbody.YPosition = 0f;
	}

	[ClientRpc]
	public void RpcSkipAppear()
	{
        TopdownActor.SetActiveShadow(true);

        EndAppear();
	}


    /// <summary>
    /// Marks the entrance done on the peer that runs it, which lets APPEAR move to IDLE.
    /// </summary>
    public void EndAppear()
	{
		IsAppeared = true;
	}

    /// <summary>
    /// Plays a weak radial distortion and a continuous 0.0625 shake at the boss on this peer.
    /// </summary>
    public void AppearShout()
    {
		GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
		GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.0625f, 0.0625f), 0.2f, 1f);
	}
	#endregion

	#region True Die
	/// <summary>
	/// Only phase 2 acts here: the body sprite and rigidbody are switched off, the shadow is
	/// destroyed, the death sound and shake play, and each fragment is activated and unparented so
	/// it stays behind when the body goes.
	/// </summary>
	private void OnTrueDiePhaseChanged(int oldValue, int newValue)
	{
        if (newValue == 2)
        {
            if (TopdownActor.bodyRenderer)
                TopdownActor.bodyRenderer.enabled = false;

            if (TopdownRigidbody)
                TopdownRigidbody.enabled = false;

            TopdownActor.DestoryShadow();

            if (trueDieSound)
            {
                trueDieSound.Play();
            }

            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.0625f, 0.0625f), 0.2f, 1f);

            foreach (var itr in trueDiePartsObject)
            {
                if (itr)
                {
                    itr.gameObject.SetActive(true);
                    itr.transform.SetParent(null);
                }
            }
        }
    }

    #endregion
}
