/*
 * Runs a two-handed boss on the server and mirrors its visuals to clients through ClientRpc calls.
 * OnStartServer spawns the hand units. Pattern starters return unless called on the server, and
 * the head and hand starters also require their state to be Idle. Coroutines and the server branch
 * of Update then advance each pattern from shared fields. Each finished laser, stomp, smash or
 * spread pattern ends by ticking the totems and possibly spawning new ones. CancelCurrentAction
 * resets all of this state, and head changes go through RpcSetHeadState so the eye animator's
 * transition table can follow them.
 */
using System.Collections;
using Febucci.UI.Examples;
using Febucci.UI;
using UnityEngine;
using System.Collections.Generic;
using Mirror;
using BulletMLLib;
using FMODUnity;
using SWS;

public class Unit_ArmadilloGolem : UnitAvatar, IHardPatternUnit
{
    /// <summary>
    /// Backing flag read by HandPattern_Laser to decide whether the hands' start heights may be
    /// swapped; OnStartServer copies it into each hand it spawns.
    /// </summary>
    private bool hardPatternActivated = false;
    public bool HardPatternActivated
    {
        get => hardPatternActivated;
        set
        {
            // Assigning also pushes the value to each hand; the if skips entries that are
            // unassigned or destroyed, since a Unity object converts to false in both cases.
            hardPatternActivated = value;
            foreach (var e in hands)
            {
                if (e)
                {
                    e.hardPatternActivated = value;
                }
            }
        }
    }
    

    /// <summary>
    /// Head states are assigned only through RpcSetHeadState and read both by the server branch of
    /// Update and by the eye animator transitions.
    /// </summary>
    public enum EHeadState
    {
        Idle,
        SpreadBullet_Begin,
        SpreadBullet_Loop,
        SpreadBullet_End,
        Subshot,
    }

    /// <summary>
    /// LaserReady, LaserFire and LaserEnd are advanced frame by frame in Update, while Stomping and
    /// ShockwaveSmash are held for the length of their coroutines.
    /// </summary>
    public enum EHandState
    {
        Idle,
        Stomping,
        LaserReady,
        LaserFire,
        LaserEnd,
        ShockwaveSmash,
    }

    EHeadState headState = EHeadState.Idle;
    [Header("Head")]
    public FMODUnity.StudioEventEmitter enterSoundEvent;

    public EHeadState HeadState => headState;

    [Header("Hands")]
    public Unit_ArmadilloGolem_Hand[] handPrefabs = new Unit_ArmadilloGolem_Hand[2];
    public Transform[] handCreatePoints = new Transform[2];  


    /// <summary>
    /// Spawned hands in create-point order; the stomp, smash and spread coroutines index or loop
    /// over it directly, so both slots must hold hands while they run.
    /// </summary>
    private Unit_ArmadilloGolem_Hand[] hands =  new Unit_ArmadilloGolem_Hand[2];
    public EHandState HandState { get; private set; } = EHandState.Idle;

    /// <summary>
    /// Interval between spread volleys; with the defaults, four volleys about 0.66 s apart are
    /// fired before the head moves to SpreadBullet_End.
    /// </summary>
    public Timer spreadBulletTimer = new Timer(0.66f);
    public int spreadBulletCount = 4;

    [Header("Eye")]
    public Animator2D_Basic eyeAnimator;

    [Header("Body")]
    public GameObject bodyObject;
    public GameObject bodyDestroyedObject;

    #region Pattern 1 Variable

    [Header("Pattern 1 : Spread Bullet")]
    Coroutine spreadBulletCoroutine;
    public GameObject spreadBulletPrefab;
    public Transform spreadBulletFirePosition;
    public GameObject bulletFireFxPrefab;
    public Transform bulletFireFxPosition;
    /// <summary>
    /// Volleys fired in the current loop; reset to zero by LoopSpreadBulletAnimation and
    /// CancelCurrentAction.
    /// </summary>
    int spreadBulletCounter = 0;
    #endregion

    #region Pattern 2 Variable
    [Header("Pattern 2: Stomp")]
    Coroutine stompingCoroutine;
    #endregion

    #region Pattern 3-1 Variable

    [Header("Pattern 3-1 : Laser")]
    public Timer laserReadyTimer = new Timer(3f);
    /// <summary>
    /// Vertical sweep speeds in units per second during LaserFire, chosen by the hand's side rather
    /// than its index.
    /// </summary>
    public float laseSpeed_left = 5f;
    public float laseSpeed_right = 2f;
    public float laserLeftXPosition = -8f;
    public float laserRightXPosition = 8f;
    /// <summary>
    /// Initial sweep range; HandPattern_Laser overwrites both through SetLaserPatternArea before
    /// the laser states read them.
    /// </summary>
    float laserMinY = -15f;
    float laserMaxY = -3f;
    public Timer laserFireTimer = new Timer(4f);
    public Timer laserEndTimer = new Timer(2f);
    /// <summary>
    /// When true the left hand starts at the bottom and the right at the top instead of the
    /// reverse; HandPattern_Laser randomizes it only while the hard pattern is active.
    /// </summary>
    bool laserMaxFlip = false;
    /// <summary>
    /// Allocated per laser pattern in HandPattern_Laser, so they are null until the first laser;
    /// Update reads them only in laser states, which are entered only through that method.
    /// Direction entries are +1 (up) or -1 (down), one per hand index.
    /// </summary>
    int[] handLaserMoveDir;
    bool[] handLaserFired;
    #endregion

    #region Pattern 3-2 Variable

    [Header("Pattern 3-2 : SubShot")]
    public GameObject subshotBulletPrefab;
    /// <summary>
    /// The burst ends once the counter reaches this value after a shot, so zero or one both give
    /// one shot per burst.
    /// </summary>
    public int subShotFireCount = 0;
    public Timer subShotTimer = new Timer(2f);
    public Timer subShotIntervalTimer = new Timer(0.25f);
    
    /// <summary>
    /// Subshot runs in two phases: waiting on subShotTimer while this is false, then firing a burst
    /// on subShotIntervalTimer while it is true.
    /// </summary>
    bool subshotFiring = false;
    int subshotFireCounter = 0;
    Transform subshotFireTarget;
    /// <summary>
    /// Aim point captured when the pattern starts and again when each burst begins, so every shot
    /// in one burst goes to the same spot even if the target moves.
    /// </summary>
    Vector3 subshotFirePosition = Vector2.zero;
    /// <summary>
    /// Set by HeadPattern_StopSubshot and honored only while waiting between bursts or when a burst
    /// completes, so a running burst always finishes.
    /// </summary>
    bool subshotStopRequest = false;
    #endregion

    #region Pattern 4 Variable
    [Header("Pattern 4 : Shockwave Smash")]
    Coroutine shockwaveSmashCoroutine;
    #endregion

    #region Pattern 5 Variable
    [Header("Pattern 5 : Random Missile")]
    public StudioEventEmitter missileStartSoundEvent;
    public GameObject launchMissileFxPrefab;
    public GameObject launchMissileWarningFxPrefab;
    public Transform missileFirePoint;
    public GameObject missileBulletPrefab;

    /// <summary>
    /// Corners of the rectangle used for launch effects and the start sound; only its left edge
    /// (LB.x) or right edge (RT.x) is sampled, as chosen by missileFxZoneDir.
    /// </summary>
    public Vector2 missileFxZone_LB;
    public Vector2 missileFxZone_RT;
    /// <summary>
    /// 0 selects the left edge; any other value selects the right edge.
    /// </summary>
    int missileFxZoneDir = 0;
    /// <summary>
    /// Client-side lists filled by the launch RPCs so OnRpcCancelCurrentAction can despawn effects
    /// still showing.
    /// </summary>
    List<SpriteFx> missileFxList = new List<SpriteFx>();
    List<SpriteFx> missileWarningFxList = new List<SpriteFx>();
    /// <summary>
    /// Server-side queue of pending strikes; Update removes each entry in the frame its missile
    /// spawns.
    /// </summary>
    List<MissileLaunchData> missiles = new List<MissileLaunchData>();
    #endregion

    #region Pattern 6 Variable
    [Header("Totem")]
    public GolemTotem totemPrefab;
    public GameObject totemCreateFxPrefab;

    /// <summary>
    /// Empty by default, in which case CreateTotem returns without placing totems.
    /// </summary>
    public Transform[] totemPoints = new Transform[0];
    List<GolemTotem> totemList = new List<GolemTotem>();

    #endregion
    [Header("Start Fx")]
    public GameObject startFxPrefab;

    [Header("End Fx")]
    public GameObject endFxPrefab;

    /// <summary>
    /// owner, maxLife and curLife feed the health ratio in CreateTotem, so owner must be assigned
    /// before a pattern finishes.
    /// </summary>
    [HideInInspector]
    public UnitAvatar owner;
    [HideInInspector]
    public int maxLife;
    [HideInInspector]
    public int curLife;
    /// <summary>
    /// Starts false, so the first Revive raises each hand's canBeTarget counter, balancing the
    /// decrement made when the hand was spawned; HandleDie lowers it again.
    /// </summary>
    bool targetable;

    #region Slot
    [Header("SlotHit Fx")]
    public Transform slotHitFxPosition;
    public GameObject[] slotHitFxPrefab;
    /// <summary>
    /// Round-robin position in slotHitFxPrefab, kept separately on each client because only the RPC
    /// advances it.
    /// </summary>
    int slotHitFxIndex = 0;


    [SyncVar, HideInInspector]
    public bool isDestroy_DramaticDying = false;
    [SyncVar, HideInInspector]
    public bool isError_DramaticDying = false;

    [ClientRpc]
    public void RpcCreateSlotOutFx()
    {
        SpriteFx.Pool.Spawn(endFxPrefab, slotHitFxPosition.position, null).SetBodyYPos(0.125f);

        if (this.dieSoundEvent != null)
        {
            this.dieSoundEvent.Play();
        }
    }

    public void CreateSlotOutFx()
    {

        RpcCreateSlotOutFx();
    }

    [ClientRpc]
    public void RpcCreateSlotHitFx()
    {
        // Each hit shakes the camera, flashes the screen 40 percent white for 0.3 s, then spawns
        // the next effect in the cycle.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.25f, 0.4f);

        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.4f), 0.3f, EFlashScreenTImeType.SCALED);

        SpriteFx.Pool.Spawn(slotHitFxPrefab[slotHitFxIndex], slotHitFxPosition.position, null);
        ++slotHitFxIndex;

        // Wraps after the last prefab; with three prefabs the hits play indices 0, 1, 2, 0 and so
        // on.
        if (slotHitFxIndex >= slotHitFxPrefab.Length)
        {
            slotHitFxIndex = 0;
        }


    }

    public void CreateSlotHitFx()
    {

        RpcCreateSlotHitFx();
    }

    #endregion

    /// <summary>
    /// Builds the eye animator's graph: the dying chain DEAD, ERROR, DESTROY, a return to IDLE on
    /// revive, and head-driven spread bullet and subshot sequences. SPREAD_BULLET_LOOP can also
    /// drop straight to IDLE when the head is reset to Idle, as CancelCurrentAction does, and
    /// SUBSHOT ends once the head is back at Idle.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();

        list.Add(new FSMTransitionMetadata("ANY", "DEAD", new FSMTransitionCriteria(() => { return !isError_DramaticDying && !isDestroy_DramaticDying && IsDead; }), false));
        list.Add(new FSMTransitionMetadata("DEAD", "ERROR", new FSMTransitionCriteria(() => { return isError_DramaticDying; }), false));
        list.Add(new FSMTransitionMetadata("ERROR", "DESTROY", new FSMTransitionCriteria(() => { return isDestroy_DramaticDying; }), false));

        list.Add(new FSMTransitionMetadata("DEAD", "IDLE", new FSMTransitionCriteria(() => { return !IsDead; }), false));
        list.Add(new FSMTransitionMetadata("IDLE", "SPREAD_BULLET_BEGIN", new FSMTransitionCriteria(() => { return headState == EHeadState.SpreadBullet_Begin; }), false));
        // Transitions with an always-true criterion lead from BEGIN to LOOP and from END and
        // SUBSHOT_END back to IDLE without testing any state.
        list.Add(new FSMTransitionMetadata("SPREAD_BULLET_BEGIN", "SPREAD_BULLET_LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("SPREAD_BULLET_LOOP", "SPREAD_BULLET_END", new FSMTransitionCriteria(() => { return headState == EHeadState.SpreadBullet_End; }), false));
        list.Add(new FSMTransitionMetadata("SPREAD_BULLET_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        list.Add(new FSMTransitionMetadata("SPREAD_BULLET_LOOP", "IDLE", new FSMTransitionCriteria(() => { return headState == EHeadState.Idle; }), false));
        list.Add(new FSMTransitionMetadata("IDLE", "SUBSHOT", new FSMTransitionCriteria(() => { return headState == EHeadState.Subshot; }), false));
        list.Add(new FSMTransitionMetadata("SUBSHOT", "SUBSHOT_END", new FSMTransitionCriteria(() => { return headState == EHeadState.Idle; }), false));
        list.Add(new FSMTransitionMetadata("SUBSHOT_END", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return list;
    }
    /// <summary>
    /// The only place headState is assigned; server code routes every head change through this
    /// call.
    /// </summary>
    [ClientRpc]
    public void RpcSetHeadState(EHeadState state)
    {
        this.headState = state;
    }

    protected override void Start()
    {
        base.Start();

        eyeAnimator.SetTransition(SetAnimationTransition());
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Hands are parented to this unit's parent rather than to it. Each copies the hard-pattern
        // flag and faction and has canBeTarget lowered by one before NetworkServer.Spawn, then
        // gets this unit as its parent field.
        for (int i = 0; i < handCreatePoints.Length; ++i)
        {
            var hand = Instantiate(handPrefabs[i], handCreatePoints[i].position, Quaternion.identity, transform.parent);
            hand.hardPatternActivated = hardPatternActivated;
            hand.Networkfaction = faction;
            hand.NetworkcanBeTarget--;
            NetworkServer.Spawn(hand.gameObject);
            hands[i] = hand;
            hand.parent = this;
        }

        // Subscribed only on the server and removed again in OnStopServer.
        OnDie += HandleDie;
        OnRevive += Revive;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        OnDie -= HandleDie;
        OnRevive -= Revive;
    }

    /// <summary>
    /// The targetable guard makes repeated death events lower each hand's counter only once per
    /// life.
    /// </summary>
    void HandleDie(DamageInstance damage)
    {
        if (targetable)
        {
            targetable = false;

            foreach (var hand in hands)
            {
                hand.NetworkcanBeTarget--;
            }
        }
    }

    /// <summary>
    /// Plays the entry effect on clients every time, but raises the hands' counters only when the
    /// golem was not already targetable.
    /// </summary>
    void Revive()
    {
        RpcReviveFx();
        if (!targetable)
        {
            targetable = true;

            foreach (var hand in hands)
            {
                hand.NetworkcanBeTarget++;
            }
        }

    }


    [ClientRpc]
    public void RpcReviveFx()
    {
        SpriteFx.Pool.Spawn(startFxPrefab, transform.position + Vector3.up * 1.78125f, null);
        enterSoundEvent.Play();
    }

    [ClientRpc]
    public void RpcCreateBulletFireFx()
    {
        SpriteFx.Pool.Spawn(bulletFireFxPrefab, bulletFireFxPosition.position, null);
    }


    
    





    /// <summary>
    /// Pattern logic runs only on the server, each frame in this order: the missile queue, then the
    /// head state, then the hand state.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (isServer)
        {

            // Walks backwards so RemoveAt does not skip the entry that slides into the freed slot.
            for (int i = missiles.Count - 1; i >= 0; --i)
            {
                // Each entry reports its warning and its launch effect once; the warning is drawn
                // at the strike point itself.
                if (missiles[i].LaunchMissileWarning(Time.deltaTime))
                {
                    RpcCreateLaunchMissileeWarning(missiles[i].targetPosition);
                }

                

                if (missiles[i].LaunchMissileFx(Time.deltaTime))
                {
                    // Picks a random point on the chosen edge, then offsets it by up to one unit;
                    // with LB (-10,-15), RT (10,-3) and dir 0 the base lies on x = -10 between y =
                    // -15 and y = -3.
                    var warningPos = missileFxZoneDir == 0 ? Vector2.Lerp(missileFxZone_LB, new Vector2(missileFxZone_LB.x, missileFxZone_RT.y), Random.value) :
                        Vector2.Lerp(new Vector2(missileFxZone_RT.x, missileFxZone_LB.y), missileFxZone_RT, Random.value);

                    RpcCreateLaunchMissileFx(warningPos + Random.insideUnitCircle * Random.Range(0, 1f));
                }

                if (missiles[i].LaunchMissile(Time.deltaTime))
                {
                    // The missile spawns at the strike point and is aimed at it, and the entry is
                    // dropped so each queued strike fires once.
                    Bullet.Pool.Spawn(missileBulletPrefab, missiles[i].targetPosition, false, EDamageFromType.DirectAttack, "BasicAttack",
                    RequestStandardDamage(), 25, 2f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 20f,
                    missiles[i].targetPosition, missiles[i].targetPosition);

                    missiles.RemoveAt(i);
                }


            }

            switch (headState)
            {
                case EHeadState.SpreadBullet_Loop:
                    
                    // Each expiry fires one volley: i takes 90, 102, up to 270, which is 16 angles
                    // 12 degrees apart, each bullet at half standard damage.
                    if (spreadBulletTimer.Update(Time.deltaTime))
                    {
                        ++spreadBulletCounter;

                        RpcCreateBulletFireFx();

                        for (float i = 90f; i <= 270f; i += 12f)
                        {
                            var value = BratavexUtility.GetVector2FromAngle(i);
                            var bullet = Bullet.Pool.Spawn(spreadBulletPrefab, spreadBulletFirePosition.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.5f, 0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.3f, transform.position, transform.position + new Vector3(value.x, value.y) * 2f);
                        }

                        // After spreadBulletCount volleys the head moves to SpreadBullet_End;
                        // EndSpreadBulletAnimation later returns it to Idle.
                        if (spreadBulletCounter >= spreadBulletCount)
                        {
                            RpcSetHeadState(EHeadState.SpreadBullet_End);
                        }


                    }                    

                    break;

                case EHeadState.Subshot:
                    if (!subshotFiring)
                    {

                        if (subShotTimer.Update(Time.deltaTime))
                        {
                            subshotFiring = true;
                            subshotFireCounter = 0;

                            // Re-aims at the target's current position as each burst starts; if
                            // the target is gone, the previous aim point is kept.
                            if (subshotFireTarget != null)
                            {
                                subshotFirePosition = subshotFireTarget.position;

                            }

                        }
                        else
                        {
                            // A stop request is honored between bursts only on frames where the
                            // wait has not just expired.
                            if (subshotStopRequest)
                            {
                                subshotStopRequest = false;
                                RpcSetHeadState(EHeadState.Idle);
                            }

                        }
                      

                    }
                    else
                    {
                        if (subShotIntervalTimer.Update(Time.deltaTime))
                        {
                            RpcCreateBulletFireFx();

                            Bullet.Pool.Spawn(subshotBulletPrefab, spreadBulletFirePosition.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.5f, 0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.3f, spreadBulletFirePosition.position, subshotFirePosition);
                            ++subshotFireCounter;

                            // Ending the burst returns to the waiting phase, where subShotTimer
                            // must expire again before the next burst.
                            if (subshotFireCounter >= subShotFireCount)
                            {
                                subshotFiring = false;

                                if (subshotStopRequest)
                                {
                                    subshotStopRequest = false;
                                    RpcSetHeadState(EHeadState.Idle);
                                }
                            }
                        }
                    }                    
                    break;
            }

            switch (HandState)
            {
                case EHandState.LaserReady:
                    // Stays true only if each present hand is within sqrt(0.8), about 0.89 units,
                    // of its start point and has not fired yet.
                    bool foundMove = true;

                    for (int i = 0; i < hands.Length; ++i)
                    {
                        var hand = hands[i];
                        if (hand == null) continue;

                        Vector3 destination;
                        // Left goes to the top of the range and right to the bottom, swapped when
                        // laserMaxFlip is set; with the default area and no flip, left heads to
                        // (-8,-3) and right to (8,-15).
                        if (hand.handSide == Unit_ArmadilloGolem_Hand.EHandSide.Left)
                        {
                            if (laserMaxFlip)
                            {
                                destination = new Vector3(laserLeftXPosition, laserMinY, 0);
                            }
                            else
                            {
                                destination = new Vector3(laserLeftXPosition, laserMaxY, 0f);
                            }

                        }
                        else
                        {
                            if (laserMaxFlip)
                            {
                                destination = new Vector3(laserRightXPosition, laserMaxY, 0);
                            }
                            else
                            {
                                destination = new Vector3(laserRightXPosition, laserMinY, 0);
                            }
                        }

                        // Distance is measured before SetMove is reissued; the move request
                        // repeats every frame until all hands arrive.
                        Vector3 curDir = destination - hand.transform.position;
                        hand.SetMove(destination, 1f);

                        if (curDir.sqrMagnitude > 0.8f || handLaserFired[i])
                        {
                            foundMove = false;
                        }
                    }

                    if (foundMove)
                    {
                        // All hands fire in the same frame and stop moving, because LaserFire then
                        // moves them by setting positions directly.
                        for (int i = 0; i < hands.Length; ++i)
                        {
                            handLaserFired[i] = true;
                            hands[i].LaserFire();
                            hands[i].StopMove();
                        }

                        HandState = EHandState.LaserFire;
                    }

                    break;

                case EHandState.LaserFire:

                    

                    // Moves each hand vertically by its side's speed and direction, reversing once
                    // it passes laserMaxY going up or laserMinY going down, so the lasers sweep
                    // back and forth.
                    for (int i =0;i < hands.Length; ++i)
                    {
                        var hand = hands[i];
                        if (hand == null) continue;

                        var pos = hand.transform.position;

                        if (hand.handSide == Unit_ArmadilloGolem_Hand.EHandSide.Left)
                        {
                            pos.y += laseSpeed_left * handLaserMoveDir[i] * Time.deltaTime;

                        }
                        else
                        {
                            pos.y += laseSpeed_right * handLaserMoveDir[i] * Time.deltaTime;
                        }

                        hand.transform.position = pos;

                        if (handLaserMoveDir[i] == 1 && pos.y > laserMaxY)
                        {
                            handLaserMoveDir[i] *= -1;
                        }
                        else if (handLaserMoveDir[i] == -1 && pos.y < laserMinY)
                        {
                            handLaserMoveDir[i] *= -1;
                        }
                    }

                    // When laserFireTimer expires, any running subshot is asked to stop and each
                    // hand ends its laser.
                    if (laserFireTimer.Update(Time.deltaTime))
                    {
                        HeadPattern_StopSubshot();
                        HandState = EHandState.LaserEnd;

                        foreach (var hand in hands)
                        {
                            hand.LaserEnd();
                        }
                    }



                    break;

                case EHandState.LaserEnd:
                    // Every frame steers each hand to a rest point two units inward from its laser
                    // column at mid-height; with the default area, left rests at (-6,-9) and right
                    // at (6,-9).
                    foreach (var hand in hands)
                    {
                        Vector3 defaultPos;
                        if (hand.handSide == Unit_ArmadilloGolem_Hand.EHandSide.Left)
                        {
                            defaultPos = new Vector3(laserLeftXPosition + 2f, (laserMinY + laserMaxY) / 2, 0);
                        }
                        else
                        {
                            defaultPos = new Vector3(laserRightXPosition - 2f, (laserMinY + laserMaxY) / 2, 0);
                        }
                        hand.SetMove(defaultPos, 1f);
                    }

                    if (laserEndTimer.Update(Time.deltaTime))
                    {                        
                        HandState = EHandState.Idle;
                        UpdateTotemState();
                        CreateTotem();
                    }
                    
                    break;
            }
        }

    }


   /// <summary>
   /// Client-side half of cancelling: despawns launch warnings and effects that the RPCs recorded
   /// on this client, then empties both lists.
   /// </summary>
   protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        foreach (var fx in missileWarningFxList)
        {
            if (fx != null && fx.IsSpawned)
            {
                fx.Despawn();
            }
        }

        foreach (var fx in missileFxList)
        {
            if (fx != null && fx.IsSpawned)
            {
                fx.Despawn();
            }
        }

        missileWarningFxList.Clear();
        missileFxList.Clear();
    }



    /// <summary>
    /// Server-side reset of every pattern: drops live bullets and queued missiles, returns the head
    /// to Idle, stops the spread coroutine and the hand coroutine matching HandState, then cancels
    /// each hand. Setting HandState to Idle also ends any laser phase, since Update advances laser
    /// states only while they are current.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        DespawnAllBullet();
        missiles.Clear();

        RpcSetHeadState(EHeadState.Idle);

        if (spreadBulletCoroutine != null) StopCoroutine(spreadBulletCoroutine);

        spreadBulletCounter = 0;

        subshotFiring = false;
        subshotFireCounter = 0;

        // The switch must run before HandState is reset, because it picks the coroutine to stop
        // from the state being left.
        switch (HandState)
        {
            case EHandState.Stomping:
                if (stompingCoroutine != null) StopCoroutine(stompingCoroutine);
                stompingCoroutine = null;
                break;

            case EHandState.ShockwaveSmash:
                if (shockwaveSmashCoroutine != null) StopCoroutine(shockwaveSmashCoroutine);
                shockwaveSmashCoroutine = null;
                break;

        }
        HandState = EHandState.Idle;
        subshotStopRequest = false;

        foreach (var hand in hands)
        {
            if (hand != null)
            {
                hand.Cancel();
            }
        }


        laserReadyTimer.SetTimer(0);
        laserFireTimer.SetTimer(0);
    }


    #region Totem  
    /// <summary>
    /// Server only; forces every recorded totem to break and forgets them all.
    /// </summary>
    public void AllDestoryToten()
    {
        if (!isServer)
        {
            return;
        }

        foreach (var totem in totemList)
        {
            if (totem != null)
            {
                totem.BreakForce();
            }
        }

        totemList.Clear();
    }
    #endregion

    #region Server
    /// <summary>
    /// Sets the synced flag that lets the eye animator leave DEAD for ERROR.
    /// </summary>
    public void SetError_DramaticDying()
    {
        if (!isServer)
        {
            return;
        }
        isError_DramaticDying = true;
    }

    /// <summary>
    /// Second dying stage: sets the flag for ERROR to DESTROY, force-kills each hand and swaps the
    /// intact body for the destroyed one on clients.
    /// </summary>
    public void SetDestroy_DramaticDying()
    {
        if (!isServer)
        {
            return;
        }

        isDestroy_DramaticDying = true;

        foreach (var hand in hands)
        {
            hand.ForceDie();
        }

        RpcSetBody();
    }


    [ClientRpc]
    public void RpcSetBody()
    {
        bodyObject.SetActive(false);
        bodyDestroyedObject.SetActive(true);
    }


    #region Head
    /// <summary>
    /// The head enters SpreadBullet_Begin and the hands stomp through MoveStompCoroutine; volleys
    /// start only once LoopSpreadBulletAnimation moves the head into the loop state.
    /// </summary>
    public void HeadPattern_SpreadBullet()
    {
        if (headState != EHeadState.Idle) return;
        if (!isServer) return;

        RpcSetHeadState(EHeadState.SpreadBullet_Begin);
        spreadBulletCoroutine = StartCoroutine(MoveStompCoroutine());
    }

    /// <summary>
    /// The target must be non-null here because its position is read at once; Update tolerates it
    /// becoming null later.
    /// </summary>
    public void HeadPattern_Subshot(Transform target)
    {
        if (!isServer) return;

        if (headState != EHeadState.Idle) return;

        RpcSetHeadState(EHeadState.Subshot);

        subShotTimer.SetTimer(-1);

        subshotFireTarget = target;
        subshotFirePosition = subshotFireTarget.position;
    }

    /// <summary>
    /// Only flags a request; Update stops the pattern between bursts.
    /// </summary>
    public void HeadPattern_StopSubshot()
    {
        if (!isServer) return;

        if (headState != EHeadState.Subshot) return;

        subshotStopRequest = true;
        
    }

    #endregion

    #region Hands

    #region Pattern 2
    /// <summary>
    /// Starts count alternating stomps toward target, beginning with a random hand.
    /// </summary>
    public void HandPattern_Stomp(int count, Transform target)
    {
        if (!isServer) return;

        if (HandState != EHandState.Idle)
        {
            return;
        }

        HandState = EHandState.Stomping;
        stompingCoroutine = StartCoroutine(StompCoroutine(count, target));
    }
    #endregion

    #region Pattern 3

    public void SetMissileFxZone(Vector2 lb, Vector2 rt)
    {
        missileFxZone_LB = lb;
        missileFxZone_RT = rt;
    }

    public void SetMissileZoneDir(int dir)
    {
        this.missileFxZoneDir = dir;
    }


    /// <summary>
    /// Plays the launch sound at the midpoint of the chosen edge; with LB (-10,-15) and RT (10,-3),
    /// dir 0 gives (-10,-9) and any other dir gives (10,-9).
    /// </summary>
    public void PlayMissileStartSound()
    {
        if (!isServer) return;

        Vector2 pos = default;
        if (missileFxZoneDir == 0)
        {
            pos = Vector2.Lerp(missileFxZone_LB, new Vector2(missileFxZone_LB.x, missileFxZone_RT.y), 0.5f);
        }
        else
        {
            pos = Vector2.Lerp(new Vector2(missileFxZone_RT.x, missileFxZone_LB.y), missileFxZone_RT, 0.5f);
        }

        RpcPlayMissileSound(pos);
    }

    [ClientRpc]
    void RpcPlayMissileSound(Vector2 pos)
    {
        missileStartSoundEvent.transform.position = pos;        
        missileStartSoundEvent.Play();                
    }


    /// <summary>
    /// Queues one strike. The three lengths are counted down together by Update's per-frame deltas:
    /// the launch effect after fxTime, the ground warning warningTimer before the strike, the
    /// missile after time.
    /// </summary>
    public void LaunchMissile(Vector3 position, float time, float fxTime, float warningTimer)
    {
        if (!isServer) return;

        missiles.Add(new MissileLaunchData(position, time, fxTime, warningTimer));
    }


    [ClientRpc]
    public void RpcCreateLaunchMissileFx(Vector2 createPos)
    {
        missileFxList.Add(SpriteFx.Pool.Spawn(launchMissileFxPrefab, createPos, null));
        
    }


    [ClientRpc]
    public void RpcCreateLaunchMissileeWarning(Vector3 targetPos)
    {
        var fx = SpriteFx.Pool.Spawn(launchMissileWarningFxPrefab, targetPos, null);
        fx.SetColor(AOEWarningFactory.HostileWarningColor);
        missileWarningFxList.Add(fx);
    }

    #endregion

    #region Pattern 4

    /// <summary>
    /// Starts the laser sweep inside the given area. Hands at even indices start sweeping up and
    /// odd ones down, and the fired flags keep LaserReady from firing twice.
    /// </summary>
    public void HandPattern_Laser(float leftX, float rightX, float minY, float maxY)
    {
        if (!isServer) return;

        if (HandState != EHandState.Idle)
        {
            return;
        }

        SetLaserPatternArea(leftX, rightX, minY, maxY);

        HandState = EHandState.LaserReady;

        foreach (var hand in hands)
        {
            hand.LaserReady();
        }

        if (hardPatternActivated)
        {
            laserMaxFlip = Random.Range(0, 2) == 0 ? true : false;
        }
        else
        {
            laserMaxFlip = false;
        }

        handLaserMoveDir = new int[hands.Length];
        handLaserFired = new bool[hands.Length];
        for (int i = 0; i < handLaserMoveDir.Length; ++i)
        {
            handLaserFired[i] = false;
            handLaserMoveDir[i] = i % 2 == 0 ? 1 : -1;
        }

    }

    public void SetLaserPatternArea(float leftX, float rightX, float minY, float maxY)
    {
        laserLeftXPosition = leftX;
        laserRightXPosition = rightX;

        laserMinY = minY;
        laserMaxY = maxY;
    }
    #endregion

    #region Pattern 5
    public void HandPattern_ShockwaveSmash(Transform target)
    {
        if (!isServer) return;

        if (HandState != EHandState.Idle)
        {
            return;
        }

        HandState = EHandState.ShockwaveSmash;
        shockwaveSmashCoroutine = StartCoroutine(ShockwaveSmashCoroutine(target));
    }

    #endregion

    #region Coroutine
    /// <summary>
    /// Companion to the spread attack: both hands rise to one unit above their spawn points, show a
    /// 0.5 s warning after 0.7 s and slam down 0.5 s later, without touching HandState or totems.
    /// </summary>
    IEnumerator MoveStompCoroutine()
    {
        if (!isServer) yield break;

        foreach (var hand in hands)
        {
            Vector3 dest;
            if (hand.handSide == Unit_ArmadilloGolem_Hand.EHandSide.Left)
            {
                dest = handCreatePoints[0].position + Vector3.up;
            }
            else
            {
                dest = handCreatePoints[1].position + Vector3.up;
            }
            hand.StompUp(null);
            hand.SetMove(dest, 1f);
        }


        yield return new WaitForSeconds(0.7f);

        foreach (var hand in hands)
        {
            hand.ShowStompWarning(0.5f);
        }

        yield return new WaitForSeconds(0.5f);

        foreach (var hand in hands)
        {
            hand.StompDown(null, false);
        }
    }

    /// <summary>
    /// Each stomp takes 1.5 s: 0.6 s tracking, a 0.8 s warning, the other hand lifted 0.4 s later
    /// unless this is the last stomp, the slam 0.4 s after that, then 0.1 s. With count 3, two
    /// hands and a start at index 1, the stomps go 1, 0, 1.
    /// </summary>
    IEnumerator StompCoroutine(int count, Transform target)
    {
        if (!isServer) yield break;

        int firstIdx = Random.Range(0, hands.Length);
        hands[firstIdx].StompUp(target);

        for (int i = 0; i < count; ++i)
        {
            hands[firstIdx].SetStompTarget(target);

            if (target == null)
            {
                // With no target the hand holds its current position.
                hands[firstIdx].SetMove(hands[firstIdx].transform.position, 1f);
            }
            else
            {
                hands[firstIdx].SetMove(target.position, 1f);
            }

            yield return new WaitForSeconds(0.6f);

            hands[firstIdx].ShowStompWarning(0.8f);

            yield return new WaitForSeconds(0.4f);

            if (i < count - 1)
            {
                hands[(firstIdx + 1) % hands.Length].StompUp(null);
            }

            yield return new WaitForSeconds(0.4f);

            // Copied into a local so the landing callback checks totems for this hand even though
            // firstIdx advances before it runs.
            var landingHand = hands[firstIdx];
            landingHand.StompDown(() =>
            {                
                CheckTotemDistnace(landingHand.transform.position);
            }, false);

            ++firstIdx;

            if (firstIdx >= hands.Length)
            {
                firstIdx = 0;
            }

            yield return new WaitForSeconds(0.1f);
        }

        // After a 0.2 s pause the hands return to their spawn points and the totems are ticked and
        // refilled.
        yield return new WaitForSeconds(0.2f);

        HandState = EHandState.Idle;
        SetMoveHandDefaultPos();

        UpdateTotemState();
        CreateTotem();
    }

    /// <summary>
    /// Three smashes using successive indices from a random start; each hand lifts toward the
    /// target, slams after 0.7 s, and on landing checks nearby totems and fires a shockwave, with
    /// 0.66 s before the next.
    /// </summary>
    IEnumerator ShockwaveSmashCoroutine(Transform target)
    {
        if (!isServer) yield break;

        int handIdx = Random.Range(0, hands.Length);


        for (int i = 0; i < 3; ++i)
        {
            var hand = hands.SafeRandomAccess(handIdx++, ArrayExtensions.ERandomAccessType.Repeat);
            hand.StompUp(target, 0.4f);

            yield return new WaitForSeconds(0.7f);


            hand.StompDown(() =>
            {
                CheckTotemDistnace(hand.transform.position);
                hand.FireShockwave();
            }, false);

         

            yield return new WaitForSeconds(0.4f + 0.2f + 0.06f);
        }

        HandState = EHandState.Idle;

        UpdateTotemState();
        CreateTotem();
    }

    #endregion

    /// <summary>
    /// Moves the head from SpreadBullet_Begin into the loop and restarts the volley count; ignored
    /// in any other state.
    /// </summary>
    public void LoopSpreadBulletAnimation()
    {
        if (headState != EHeadState.SpreadBullet_Begin)
        {
            return;
        }

        if (!isServer) return;

        RpcSetHeadState(EHeadState.SpreadBullet_Loop);

        spreadBulletCounter = 0;
    }


    /// <summary>
    /// Finishes the spread attack from any of its three states, then ticks and refills the totems.
    /// </summary>
    public void EndSpreadBulletAnimation()
    {
        if (headState != EHeadState.SpreadBullet_Begin &&
            headState != EHeadState.SpreadBullet_Loop &&
            headState != EHeadState.SpreadBullet_End)
        {
            return;
        }

        if (!isServer) return;

        RpcSetHeadState(EHeadState.Idle);

        UpdateTotemState();
        CreateTotem();
    }

    #endregion
    #endregion
    #region Totem
    /// <summary>
    /// Runs when a laser, stomp, smash or spread pattern finishes, reporting false to each totem.
    /// </summary>
    void UpdateTotemState()
    {
        foreach (var totem in totemList)
        {
            totem.PatternCount(false);
        }
    }

    /// <summary>
    /// Runs when a stomp or smash hand lands; totems within 1.5 units of the landing point are told
    /// true.
    /// </summary>
    void CheckTotemDistnace(Vector3 handPos)
    {
        foreach (var totem in totemList)
        {
            if ((totem.transform.position - handPos).magnitude < 1.5f)
            {
                totem.PatternCount(true);
            }
        }
    }

    
    /// <summary>
    /// Refills totems up to a cap that rises as health falls: 3 normally, 4 below a ratio of 0.66,
    /// 5 below 0.32.
    /// </summary>
    void CreateTotem()
    {
        if (!isServer) return;

        if (totemPoints.Length == 0) return;

        // Blends the golem's lives and the owner's health over maxLife + 1 equal parts; maxLife 2,
        // curLife 1 and owner.HpRatio 0.5 give 1/3 + 0.5/3 = 0.5, so the cap becomes 4.
        var hpRatio = ((1f / (maxLife + 1)) * curLife) + (owner.HpRatio * (1f / (maxLife + 1)));        

        var maxTotems = 3;

        if (hpRatio < 0.32f)
        {
            maxTotems = 5;
        }
        else if (hpRatio < 0.66f)
        {
            maxTotems = 4;
        }

        if (totemList.Count >= maxTotems)
        {
            return;
        }

        // Copied so points used in this call can be removed without changing totemPoints.
        List<Transform> candiatePoints = new List<Transform>(totemPoints);

        // Places at most two totems per call, each at a different totem point. A random spot
        // within 1.5 units of an existing totem is rejected and redrawn without counting, at most
        // 20 draws per call.
        int counter = 0;
        int draws = 0;
        while (counter < 2 && candiatePoints.Count > 0 && draws++ < 20)
        {
            var tPos = candiatePoints.GetRandom();
            // The spawn point lies up to 2 units from the chosen totem point.
            var createPos = tPos.position + (Vector3)Random.insideUnitCircle * 2f;

            bool createPossible = true;

            foreach (var otherTPos in totemList)
            {
                if ((otherTPos.transform.position - createPos).magnitude < 1.5f)
                {
                    createPossible = false;
                    break;
                }
            }

            if (createPossible)
            {
                var totem = Instantiate(totemPrefab, createPos, Quaternion.identity, transform.parent);
                NetworkServer.Spawn(totem.gameObject);
                // The callback, when the totem invokes it, removes that totem from totemList so
                // the cap counts only current totems.
                totem.Initialize(this, RequestStandardDamage() * 0.5f, (prop) =>
                {
                    totemList.Remove(prop as GolemTotem);
                });
                RpcCreateTotemSpawnFx(createPos);
                
                totemList.Add(totem);
                candiatePoints.Remove(tPos);

                if (totemList.Count >= maxTotems)
                {
                    return;
                }

                ++counter;
            }
        }
    }

    [ClientRpc]
    public void RpcCreateTotemSpawnFx(Vector3 createPos)
    {
        SpriteFx.Pool.Spawn(totemCreateFxPrefab, createPos + Vector3.down * 0.0001f, null);
    }


    /// <summary>
    /// Halts each hand and forces it down, passing true as StompDown's second argument, without
    /// sending it home.
    /// </summary>
    public void StopMoveHand()
    {
        foreach (var hand in hands)
        {
            hand.StopMove();
            hand.StompDown(null, true);
        }      
    }

    /// <summary>
    /// Does what StopMoveHand does, then sends each hand back to its spawn point by side.
    /// </summary>
    public void SetMoveHandDefaultPos()
    {
        foreach (var hand in hands)
        {
            hand.StopMove();
            hand.StompDown(null, true);

            Vector3 dest;
            if (hand.handSide == Unit_ArmadilloGolem_Hand.EHandSide.Left)
            {                
                dest = handCreatePoints[0].position;
            }
            else
            {                
                dest = handCreatePoints[1].position;
            }
            hand.SetMove(dest, 1f);
        }
    }


    #endregion

    /// <summary>
    /// Per-strike countdowns advanced by Update. The warning and effect each report true once,
    /// while LaunchMissile reports on each expiry and relies on the caller removing the entry.
    /// </summary>
    class MissileLaunchData
    {
        public Vector3 targetPosition;
        Timer delayTimer = new Timer(2f);
        Timer fxdelayTimer = new Timer(2f);
        Timer warningTimer = new Timer(2f);
        bool fxChance = true;
        bool warningChance = true;

        public MissileLaunchData(Vector3 tp, float time, float fxTime, float warningTime)
        {
            targetPosition = tp;
            delayTimer.time = time;
            fxdelayTimer.time = fxTime;
            // The warning leads the strike by warningTime; time 3 and warningTime 1 give a warning
            // timer of 2. The 2 s lengths in the field initializers are replaced here.
            warningTimer.time = time - warningTime;
        }

        public bool LaunchMissileFx(float time)
        {
            if (!fxChance) return false;

            if (fxdelayTimer.Update(time))
            {
                fxChance = false;
                return true;
            }

            return false;
        }

        public bool LaunchMissileWarning(float time)
        {
            if (!warningChance) return false;

            if (warningTimer.Update(time))
            {
                warningChance = false;
                return true;
            }

            return false;
        }

        public bool LaunchMissile(float time)
        {
            if (delayTimer.Update(time))
            {
                return true;
            }

            return false;
        }
    }
}
