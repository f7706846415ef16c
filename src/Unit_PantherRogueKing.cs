/*
 * Drives a networked boss with several attack patterns: a melee swing with an eight-way bullet
 * follow-up, a four-quadrant dagger spread, a slow shuriken fan, aimed random daggers, a dashing
 * fury attack, stealth, shadow clones and a two-step true death. The server starts each pattern by
 * setting the synced patternState and steeringSpeed, and by emptying sharedCB. Some patterns also
 * fire a ClientRpc that sets a clientside Trigger. SetAnimationTransition turns those triggers and
 * synced values into animator states. The animation then calls the Begin/Fire/End methods on every
 * peer: all peers draw warnings and effects, and only the server spawns bullets and attacks and
 * finally returns the state to Idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_PantherRogueKing : UnitAvatar, IHardPatternUnit
{
    public enum EPatternState
    {
        Idle,
        DaggerSpread,
        SlowShuriken,
        Fury,
        BasicAttack,
    }

    /// <summary>
    /// Synced to clients; the animator's BASICATTACK, FURY_LOOP and FURY_END_LOOP transitions read
    /// it directly, and the server's Update ends a fury by setting it back to Idle.
    /// </summary>
    [SyncVar]
    public EPatternState patternState;
    /// <summary>
    /// Plain pass-through to the field, with no hook, unlike NetworkisStealthed.
    /// </summary>
    public EPatternState NetworkpatternState { get => patternState; set => patternState = value; }

    [Header("Pattern : Basic Attack")]
    public NewWeaponFireData basicAttackFireData;
    public GameObject basicAttack2BulletPrefab;
    /// <summary>
    /// The same list is passed to every attack and bullet spawned during one pattern, and each
    /// pattern start empties it so nothing carries over from the previous pattern.
    /// </summary>
    private List<CombatBehaviour> sharedCB = new List<CombatBehaviour>();
    /// <summary>
    /// Lines drawn by CreateBasicAttack2Warning; Update snaps them to the boss position every frame
    /// until FireBasicAttack2Animation drops them.
    /// </summary>
    private List<UI_AOEWarning_RangeAttackLine> basicAttack2Warnings = new List<UI_AOEWarning_RangeAttackLine>();
    /// <summary>
    /// Gates the extra hard-mode volleys: the eight-way basic attack follow-up and the
    /// three-shuriken second throw.
    /// </summary>
    public bool HardPatternActivated { get; set; }

    [Header("Pattern : Dagger Spread")]
    public GameObject daggerSpreadBulletPrefab;
    public GameObject daggerSpreadFxObject;
    public FMODUnity.EventReference daggerSpreadSound;
    public FMODUnity.EventReference daggerSpreadThrowSound;
    private List<UI_AOEWarning_PantherArc> daggerSpreadWarnings = new List<UI_AOEWarning_PantherArc>();
    /// <summary>
    /// Set true by RpcDaggerSpread on each client and read through IsTriggered by the IDLE to
    /// DAGGER_SPREAD transition.
    /// </summary>
    public Trigger daggerSpreadAnimationTriggerClientside = new Trigger();

    [Header("Pattern : Slow Shuriken")]
    public GameObject slowShurikenBulletPrefab;
    public GameObject slowShurikenFxObject;
    public FMODUnity.EventReference slowShurikenSound;
    public FMODUnity.EventReference slowShurikenThrowSound;
    /// <summary>
    /// Exactly two entries while a shuriken warning is up; Update only re-aims them when the count
    /// is two.
    /// </summary>
    private List<UI_AOEWarning_RangeAttackLine> slowShurikenWarnings = new List<UI_AOEWarning_RangeAttackLine>();
    public Trigger slowShurikenAnimationTriggerClientside = new Trigger();

    [Header("Pattern : Random Dagger")]
    public GameObject randomDaggerBulletPrefab;
    /// <summary>
    /// Stored by RandomDagger on the server and read later by FireRandomDaggerAnimation, so the
    /// volley aims at the position chosen when the pattern began.
    /// </summary>
    public Vector3 randomDaggerTargetPosition;
    public Trigger randomDaggerAnimationTriggerClientside = new Trigger();
    public FMODUnity.EventReference randomDaggerThrowSound;

    [Header("Pattern : Fury")]
    public NewWeaponFireData furyFireData;
    public float furySpeed = 12f;
    /// <summary>
    /// Set on the server in Fury and on clients in RpcFuryTrigger; clients use it only to pick dust
    /// effects.
    /// </summary>
    public Vector3 furyDirection;
    [SyncVar]
    public bool furySwing;
    public bool NetworkfurySwing { get => furySwing; set => furySwing = value; }
    /// <summary>
    /// Server-only flag raised by MoveFuryAnimation; while set, Update moves the boss and runs
    /// furyMoveTimer.
    /// </summary>
    public bool furyMoving;
    public Timer furyMoveTimer = new Timer(1f);
    public Timer furySilhouetteFxTimer = new Timer(0.1f);
    /// <summary>
    /// One prefab per equal slice of the full circle, picked by the fury direction in Update.
    /// </summary>
    public GameObject[] furyDustPrefabs = new GameObject[0];
    public Trigger furyAnimationTriggerClientside = new Trigger();
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;
    public float furyAttackDashSpeed = 10f;
    public float furyAttackDashTime = 0.5f;

    [Header("Shadow Clone")]
    public PantherRogueKingShadow shadowPrefab;
    /// <summary>
    /// Every shadow spawned by CreateShadow; DestroyShadow and CancelCurrentAction remove them.
    /// </summary>
    private List<PantherRogueKingShadow> shadowList = new List<PantherRogueKingShadow>();

    [Header("Stealth")]
    public StealthSilhouetteWrapper stealthSilhouettePrefab;
    [SyncVar(hook = nameof(HookStealthedValue))]
    public bool isStealthed;
    /// <summary>
    /// Calls the hook itself when the value changes, so the server also hides the sprite and plays
    /// the stealth effects.
    /// </summary>
    public bool NetworkisStealthed { get => isStealthed; set { bool old = isStealthed; isStealthed = value; if (old != value) HookStealthedValue(old, value); } }
    /// <summary>
    /// Records that this class started invulnerability for stealth, so StartInvulnerable and
    /// StopInvulnerable are each called once per stealth period.
    /// </summary>
    private bool stealthInvincible;
    private Timer stealthAlphaAnimationTimer = new Timer(0.05f);
    public FMODUnity.EventReference stealthSound;
    public FMODUnity.EventReference stealthEndSound;

    [Header("True Die")]
    [SyncVar]
    public int trueDiePhase;
    /// <summary>
    /// 1 moves the animator from FALL, DEADFALL or IDLE into TRUEDIE1; 2 then moves it on to
    /// TRUEDIE2.
    /// </summary>
    public int NetworktrueDiePhase { get => trueDiePhase; set => trueDiePhase = value; }

    public override void OnStartServer()
    {
        // The boss spawns stealthed. Going from false to true runs HookStealthedValue, and
        // canBeTarget drops by one the same way SetStealth(true) lowers it.
        base.OnStartServer();
        NetworkisStealthed = true;
        NetworkcanBeTarget = (sbyte)(canBeTarget - 1);
    }

    protected override void Update()
    {
        base.Update();

        // Keeps the hard-mode basic attack warnings centred on the boss while it moves during the
        // wind-up.
        foreach (var item in basicAttack2Warnings)
        {
            if (item != null && item.IsSpawned)
            {
                item.transform.position = transform.position;
            }
        }

        if (patternState == EPatternState.Fury)
        {
            // "Death Silhouette" GFX for Fury
            if (!isStealthed)
            {
                // Fury afterimages: while visible and in Fury, every 0.1 s spawns a black copy of
                // the current sprite plus a dust effect facing the dash.
                if (furySilhouetteFxTimer.Update(Time.deltaTime))
                {
                    var silhouette = SilhouetteFx.Pool.Spawn(transform.position);
                    silhouette.SetSprite(TopdownActor.bodyRenderer.sprite, Color.black, transform.localScale, 0.35f);

                    if (furyDustPrefabs.Length > 0)
                    {
                        // The half-span offset centres each slot on a multiple of the span. With 8
                        // prefabs the span is 45: a direction of 100° gives 122.5 and index 2, and
                        // 350° gives 372.5, index 8, which wraps to 0. A negative angle first gets
                        // 360 added.
                        var angleSpan = 360f / furyDustPrefabs.Length;
                        var ang = BratavexUtility.GetAngleFromVector(furyDirection) + angleSpan * 0.5f;
                        if (ang < 0) ang += 360;
                        var index = Mathf.FloorToInt(ang / angleSpan);
                        if (index >= furyDustPrefabs.Length) index = 0;
                        SpriteFx.Pool.Spawn(furyDustPrefabs[index], transform.position, null);
                    }


                }
            }
        }

        if (isServer)
        {
            // Server-side fury movement: it drifts along furyDirection unless stealthed or
            // swinging, because the swing uses its own attack dash.
            if (furyMoving)
            {
                if (!isStealthed)
                {
                    if (!furySwing)
                    {
                        TopdownRigidbody.RequestMove(furySpeed * Time.deltaTime * furyDirection);
                    }
                }

                // When the move timer expires the pattern ends with no swing. Setting Idle lets
                // FURY_LOOP or FURY_END_LOOP go back to IDLE.
                if (furyMoveTimer.Update(Time.deltaTime))
                {
                    NetworkpatternState = EPatternState.Idle;
                    steeringSpeed = 1;
                    furyMoving = false;
                }
            }
        }

        // 표창 경고 트래킹 6/4
        if (slowShurikenWarnings.Count == 2)
        {
            // Re-aims the two shuriken warnings each frame. Both start 0.33 units from the boss
            // toward the look position and run 3 units at 45° to either side of that aim, so they
            // stay 90° apart.
            var angleVec = CurrentLookingPosition - (Vector2)transform.position;
            var stPoint = (Vector2)transform.position + angleVec.normalized * 0.33f;
            float angle = BratavexUtility.GetAngle(CurrentLookingPosition - stPoint);
            if (slowShurikenWarnings[0] != null && slowShurikenWarnings[0].IsSpawned)
                slowShurikenWarnings[0].SetFromTo(stPoint, stPoint + BratavexUtility.GetVector2FromAngle(angle - 45f) * 3f);
            if (slowShurikenWarnings[1] != null && slowShurikenWarnings[1].IsSpawned)
                slowShurikenWarnings[1].SetFromTo(stPoint, stPoint + BratavexUtility.GetVector2FromAngle(angle + 45f) * 3f);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();

        // Pattern : Dagger Spread
        list.Add(new FSMTransitionMetadata("IDLE", "DAGGER_SPREAD", new FSMTransitionCriteria(daggerSpreadAnimationTriggerClientside.IsTriggered)));
        // Each pattern state goes back to IDLE with an always-true condition and the extra true
        // flag, the same form used for FURY to FURY_LOOP and FURY_SWING to FURY_END_LOOP.
        list.Add(new FSMTransitionMetadata("DAGGER_SPREAD", "IDLE", new FSMTransitionCriteria(() => true), true));

        // Pattern : Slow Shuriken
        list.Add(new FSMTransitionMetadata("IDLE", "SLOW_SHURIKEN", new FSMTransitionCriteria(slowShurikenAnimationTriggerClientside.IsTriggered)));
        list.Add(new FSMTransitionMetadata("SLOW_SHURIKEN", "IDLE", new FSMTransitionCriteria(() => true), true));

        // Pattern : Random Dagger
        list.Add(new FSMTransitionMetadata("IDLE", "RANDOMDAGGER", new FSMTransitionCriteria(randomDaggerAnimationTriggerClientside.IsTriggered)));
        list.Add(new FSMTransitionMetadata("RANDOMDAGGER", "IDLE", new FSMTransitionCriteria(() => true), true));

        // Pattern : Fury
        list.Add(new FSMTransitionMetadata("IDLE", "FURY", new FSMTransitionCriteria(furyAnimationTriggerClientside.IsTriggered)));
        list.Add(new FSMTransitionMetadata("FURY", "FURY_LOOP", new FSMTransitionCriteria(() => true), true));

        // Leaves the loop for the swing once the server has synced furySwing; otherwise the loop
        // waits for patternState to return to Idle.
        list.Add(new FSMTransitionMetadata("FURY_LOOP", "FURY_SWING", new FSMTransitionCriteria(() => furySwing)));
        list.Add(new FSMTransitionMetadata("FURY_LOOP", "IDLE", new FSMTransitionCriteria(() => patternState == EPatternState.Idle)));
        list.Add(new FSMTransitionMetadata("FURY_SWING", "FURY_END_LOOP", new FSMTransitionCriteria(() => true), true));
        list.Add(new FSMTransitionMetadata("FURY_END_LOOP", "IDLE", new FSMTransitionCriteria(() => patternState == EPatternState.Idle)));

        // Pattern : Basic Attack
        list.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK", new FSMTransitionCriteria(() => patternState == EPatternState.BasicAttack)));
        list.Add(new FSMTransitionMetadata("BASICATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        // True Die
        list.Add(new FSMTransitionMetadata("FALL", "TRUEDIE1", new FSMTransitionCriteria(() => trueDiePhase >= 1)));
        list.Add(new FSMTransitionMetadata("DEADFALL", "TRUEDIE1", new FSMTransitionCriteria(() => trueDiePhase >= 1)));
        list.Add(new FSMTransitionMetadata("IDLE", "TRUEDIE1", new FSMTransitionCriteria(() => trueDiePhase >= 1)));
        // Uses ==, so TRUEDIE2 needs phase exactly 2, while entering TRUEDIE1 accepts any phase of
        // 1 or more.
        list.Add(new FSMTransitionMetadata("TRUEDIE1", "TRUEDIE2", new FSMTransitionCriteria(() => trueDiePhase == 2)));

        return list;
    }

    /// <summary>
    /// Server-side abort: returns to Idle with full steering, stops fury movement and swing,
    /// removes all shadows and ends stealth invulnerability without changing isStealthed.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        NetworkpatternState = EPatternState.Idle;
        sharedCB.Clear();
        steeringSpeed = 1;
        furyMoving = false;
        NetworkfurySwing = false;

        // DestroyShadow removes items from shadowList, so the list is copied and cleared first.
        // Enumerating shadowList itself while it changes would throw.
        var temp = new List<PantherRogueKingShadow>(shadowList);
        shadowList.Clear();
        foreach (var item in temp)
        {
            DestroyShadow(item);
        }

        if (stealthInvincible)
        {
            StopInvulnerable();
            stealthInvincible = false;
        }
    }

    /// <summary>
    /// Client-side half of the cancel: despawns dagger and shuriken warnings and the fury warning,
    /// and hides both hand effects. The basic attack warnings and random dagger lines are not
    /// touched here.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        foreach (var item in daggerSpreadWarnings)
        {
            if (item != null && item.IsSpawned)
            {
                item.Despawn();
            }
        }
        daggerSpreadWarnings.Clear();

        foreach (var item in slowShurikenWarnings)
        {
            if (item != null && item.IsSpawned)
            {
                item.Despawn();
            }
        }
        slowShurikenWarnings.Clear();

        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        slowShurikenFxObject.gameObject.SetActive(false);
        daggerSpreadFxObject.gameObject.SetActive(false);
    }

    [Server]
    public void BasicAttack()
    {
        // Steering 0 holds the boss still until EndBasicAttackAnimation restores it to 1.
        steeringSpeed = 0;
        sharedCB.Clear();
        NetworkpatternState = EPatternState.BasicAttack;
    }

    /// <summary>
    /// 실제 75프레임, 애니메이션 FPS 50, 애니메이션 실시간으로 시도
    /// 보스 쪽은 TopdownActor의 updateMaxFPSReach 를 60으로 설정해서
    /// 문제 없이 돌아감
    /// </summary>
    public void FireBasicAttackAnimation()
    {
        var angle = CurrentLookingPosition - (Vector2)transform.position;
        // The swing effect plays on every peer 0.6 units above the pivot, and is rotated toward
        // the current look position.
        basicAttackFireData.CreateSwingFx(false, transform, transform.position + new Vector3(0, 0.6f), new Vector3(0, 0, BratavexUtility.GetAngleFromVector(angle)), 1f, -1, 0f);
        if (isServer)
        {
            // Only the server creates the damaging attack, so a hit is applied once no matter how
            // many clients run the animation.
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, CurrentLookingPosition, 0.6f, null, sharedCB);
        }
    }

    public void CreateBasicAttack2Warning()
    {
        if (HardPatternActivated)
        {
            // Replaced rather than despawned. The eight lines at 0, 45, …, 315 degrees are 4 units
            // long.
            basicAttack2Warnings.Clear();
            for (float ang = 0; ang < 360f; ang += 45)
            {
                var warningLine = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position,
                    (Vector2)transform.position + BratavexUtility.GetVector2FromAngle(ang) * 4f,
                    AOEWarningFactory.HostileWarningColor, 0.25f);
                basicAttack2Warnings.Add(warningLine);
            }
        }
    }

    public void FireBasicAttack2Animation()
    {
        if (HardPatternActivated)
        {
            if (isServer)
            {
                // Eight bullets at half standard damage along the same eight angles as the warning
                // lines.
                for (float ang = 0; ang < 360f; ang += 45)
                {
                    var bullet = Bullet.Pool.Spawn(basicAttack2BulletPrefab,
                        transform.position, false,
                        EDamageFromType.DirectAttack,
                        "BasicAttack", RequestStandardDamage() * 0.5f, 25, 3f, this,
                        GetHostileFactionLayers(EDamageFromType.DirectAttack),
                        0.5f,
                        transform.position, transform.position + (Vector3)BratavexUtility.GetVector2FromAngle(ang), sharedCB);
                }
            }

            // Runs on every peer so Update stops repositioning the warnings once the volley is
            // out.
            basicAttack2Warnings.Clear();
        }
    }

    public void EndBasicAttackAnimation()
    {
        if (isServer)
        {
            NetworkpatternState = EPatternState.Idle;
            steeringSpeed = 1;
        }
    }

    // ---------------------------------------------------------------------------------
    // dagger spread

    [Server]
    public void DaggerSpread()
    {
        NetworkpatternState = EPatternState.DaggerSpread;
        sharedCB.Clear();
        // Steering 0 holds the boss still until EndDaggerSpreadAnimation restores it.
        steeringSpeed = 0.0f;
        RpcDaggerSpread();
    }

    [ClientRpc]
    private void RpcDaggerSpread()
    {
        daggerSpreadAnimationTriggerClientside.SetValue(true);
    }

    public void BeginDaggerSpreadAnimation()
    {
        if(daggerSpreadSound.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(daggerSpreadSound, transform.position);
        }

        // spawn warning
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this) == true)
        {
            daggerSpreadWarnings.Clear();
            // Four arcs, rotated to 0, 90, 180 and 270 degrees, one per quadrant the daggers will
            // cover.
            for (float ang = 0; ang < 360f; ang += 360f / 4f)
            {
                var arc = UIManager.Pool.Spawn<UI_AOEWarning_PantherArc>(transform.position);
                arc.transform.eulerAngles = new Vector3(0, 0, ang);
                arc.SetTime(1f);
                arc.SetColor(AOEWarningFactory.HostileWarningColor);
                daggerSpreadWarnings.Add(arc);
            }
        }
    }

    public void FireDaggerSpreadAnimation()
    {
        if (isServer)
        {
            // Bullets come only from the server coroutine; camera shake and sound play on every
            // peer.
            StartCoroutine(DaggerSpreadCoroutine());
        }

        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,
            EShakeCameraType.Impact, Vector2.right * 0.0625f, 0.25f, 1);

        if (daggerSpreadThrowSound.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(daggerSpreadThrowSound, transform.position);
        }
    }

    private IEnumerator DaggerSpreadCoroutine()
    {
        
        // Two waves 0.02 s apart. Each quadrant gets angles 17.5, 28.5, 39.5, 50.5, 61.5 and 72.5
        // past its edge, so each wave has 24 daggers and the whole attack has 48.
        for (int speedTier = 0; speedTier < 2; speedTier++)
        {
            for (float ang = 0; ang < 360f; ang += 90) // 각 사분면
            {
                for (float spread = 17.5f; spread <= 72.5f; spread += 11f)  // 72.5
                {
                    var dirVector = BratavexUtility.GetVector2FromAngle(ang + spread) * 3f;
                    var bullet = Bullet.Pool.Spawn(daggerSpreadBulletPrefab,
                        transform.position, false,
                        EDamageFromType.DirectAttack,
                        "BasicAttack", RequestStandardDamage(), 25, 3f, this,
                        GetHostileFactionLayers(EDamageFromType.DirectAttack),
                        0.5f,
                        transform.position, transform.position + (Vector3)dirVector, sharedCB);
                    // The first wave flies at 0.65 speed and the second at 1.0, so the two rings
                    // spread apart.
                    bullet.speedScale = speedTier * 0.35f + 0.65f;
                }
            }
            yield return new WaitForSeconds(0.02f);
        }
    }

    public void EndDaggerSpreadAnimation()
    {
        if (isServer)
        {
            NetworkpatternState = EPatternState.Idle;
            steeringSpeed = 1;
        }
        // Only drops the references; the arcs are not despawned here.
        daggerSpreadWarnings.Clear();
    }

    public void ShowDaggerSpreadFxAnimation()
    {
        daggerSpreadFxObject.gameObject.SetActive(true);
    }

    public void HideDaggerSpreadFxAnimation()
    {
        daggerSpreadFxObject.gameObject.SetActive(false);
    }

    // ---------------------------------------------------------------------------------

    [Server]
    public void SlowShuriken()
    {
        NetworkpatternState = EPatternState.SlowShuriken;
        sharedCB.Clear();
        // Steering is lowered to 0.2 here, rather than to 0 as the other patterns do.
        steeringSpeed = 0.2f;
        RpcSlowShuriken();
    }

    [ClientRpc]
    private void RpcSlowShuriken()
    {
        slowShurikenAnimationTriggerClientside.SetValue(true);
    }

    public void BeginSlowShurikenAnimation()
    {
        // 표창 디스플레이
        slowShurikenFxObject.gameObject.SetActive(true);

        if (slowShurikenSound.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(slowShurikenSound, transform.position);
        }

        // 표창 경고 비우기
        foreach (var item in slowShurikenWarnings)
        {
            if (item != null && item.IsSpawned)
            {
                item.Despawn();
            }
        }
        slowShurikenWarnings.Clear();

        // 경고 출력
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this) == true)
        {
            var angleVec = CurrentLookingPosition - (Vector2)transform.position;
            var stPoint = (Vector2)transform.position + angleVec.normalized * 0.33f;
            var targetPos = CurrentLookingPosition;
            float angle = BratavexUtility.GetAngle(targetPos - stPoint);
            var warningLine1 = AOEWarningFactory.CreateAoe_RangeAttackLine(stPoint,
                stPoint + BratavexUtility.GetVector2FromAngle(angle - 45) * 3f,
                AOEWarningFactory.HostileWarningColor, 0.6f);
            slowShurikenWarnings.Add(warningLine1);

            // targetTracking은 animation loop로 전체 돌리고
            // 여기선 시작 당시 위치로 라인만 배치할것
            var warningLine2 = AOEWarningFactory.CreateAoe_RangeAttackLine(stPoint,
                stPoint + BratavexUtility.GetVector2FromAngle(angle + 45) * 3,
                AOEWarningFactory.HostileWarningColor, 0.6f);
            slowShurikenWarnings.Add(warningLine2);
        }
    }

    public void FireSlowShurikenAnimation()
    {
        if (slowShurikenThrowSound.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(slowShurikenThrowSound, transform.position);
        }
            if (isServer)
        {
            float selfAngle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            // The float step gives -80, -53.334, -26.668, -0.002, 26.664, 53.33 and 79.996, which
            // is seven shuriken; the last value stays just under the 80 limit.
            for (float ang = -80; ang <= 80f; ang += 26.666f)
            {
                var dirVector = BratavexUtility.GetVector2FromAngle(selfAngle + ang) * 3f;
                var bullet = Bullet.Pool.Spawn(slowShurikenBulletPrefab,
                    transform.position, false,
                    EDamageFromType.DirectAttack,
                    "BasicAttack", RequestStandardDamage(), 25, 3f, this,
                    GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    0.5f,
                    transform.position, transform.position + (Vector3)dirVector, sharedCB);
                // Each shuriken gets its own random speed between 0.9 and 1.0, so the fan does not
                // leave in a straight line.
                bullet.speedScale = Random.Range(0f, 0.1f) + 0.9f;
            }
        }
    }
    public void FireSlowShuriken2Animation()
    {
        if (HardPatternActivated)
        {
            if (slowShurikenThrowSound.IsNull == false)
            {
                FMODUnity.RuntimeManager.PlayOneShot(slowShurikenThrowSound, transform.position);
            }
            
            if (isServer)
            {
                float selfAngle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
                // The hard-mode second throw uses -80, 0 and 80, so it adds three shuriken.
                for (float ang = -80; ang <= 80f; ang += 80f)
                {
                    var dirVector = BratavexUtility.GetVector2FromAngle(selfAngle + ang) * 3f;
                    var bullet = Bullet.Pool.Spawn(slowShurikenBulletPrefab,
                        transform.position, false,
                        EDamageFromType.DirectAttack,
                        "BasicAttack", RequestStandardDamage(), 25, 3f, this,
                        GetHostileFactionLayers(EDamageFromType.DirectAttack),
                        0.5f,
                        transform.position, transform.position + (Vector3)dirVector, sharedCB);
                    bullet.speedScale = Random.Range(0f, 0.1f) + 0.9f;
                }
            }
        }
    }

    public void EndSlowShurikenAnimation()
    {
        if (isServer)
        {
            NetworkpatternState = EPatternState.Idle;
            steeringSpeed = 1;
        }

        // 표창 경고 비우기
        foreach (var item in slowShurikenWarnings)
        {
            if (item != null && item.IsSpawned)
            {
                item.Despawn();
            }
        }
        // An empty list also stops the per-frame tracking in Update.
        slowShurikenWarnings.Clear();
    }

    // ---------------------------------------------------------------------------------

    [Server]
    public void Fury(Vector2 direction)
    {
        // Starts the fury wind-up: the boss is held still, the swing flag is cleared and the move
        // timer is reset, so movement only begins when the animation calls MoveFuryAnimation.
        furyDirection = direction;
        NetworkpatternState = EPatternState.Fury;
        sharedCB.Clear();
        steeringSpeed = 0f;
        NetworkfurySwing = false;
        furyMoveTimer.SetTimer(0);
        RpcFuryTrigger(direction);
    }

    [ClientRpc]
    private void RpcFuryTrigger(Vector2 direction)
    {
        // Clients receive the direction so their afterimage dust matches the dash, and any fury
        // warning left from before is removed.
        furyDirection = direction;
        furyAnimationTriggerClientside.SetValue(true);
        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (CombatManager.Instance)
        {
            CombatManager.Instance.CheckAttackWarningVisible(this);
        }
    }

    [Server]
    public void FurySwing()
    {
        // Ignored if the pattern has already ended. Otherwise the synced flag moves clients to
        // FURY_SWING, stops the drift in Update and starts a decelerating dash along
        // furyDirection.
        if (patternState == EPatternState.Fury)
        {
            NetworkfurySwing = true;

            if (isServer)
            {
                SetAttackDash(furyDirection * furyAttackDashSpeed, EAttackDashCurveType.Deceleration, furyAttackDashTime);
            }
        }
    }

    public void MoveFuryAnimation()
    {
        if (isServer)
        {
            // Movement starts here, so furyMoveTimer only counts time spent moving.
            furyMoving = true;
        }
    }

    /// <summary>
    /// PantherRogueKing의 경우 2연타라 apply effect가 가능함
    /// 꼭 이 함수가 아니더라도 중간에 fire하는 스윙 이펙트가 있으면 Apply 처리하면됨.
    /// </summary>
    public void FireFuryAnimation()
    {
        if (isServer)
        {
            // A short-reach hit aimed one unit along furyDirection, using the same sharedCB as the
            // rest of this fury.
            furyFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, transform.position + furyDirection, 0.2f, null, sharedCB);
        }

        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous,
            Vector2.right * 0.0625f, 0.125f, 1);
    }
    
    [Server]
    public void SetStealth(bool stealth)
    {
        // canBeTarget changes only when the stealth state actually flips, so repeated calls do not
        // drift it. For example, 1 goes to 0 on hiding, stays 0 if hidden again, and goes back to
        // 1 on reveal.
        if (isStealthed != stealth)
        {
            if (stealth)
            {
                // ongoing이 아닐 때 스텔스 상태가 됨 = 타겟성이 사라짐
                NetworkcanBeTarget = (sbyte)(canBeTarget - 1);
            }
            else
            {
                // ongoing이 아닐 때 스텔스가 풀림 = 타겟성이 등장함
                NetworkcanBeTarget = (sbyte)(canBeTarget + 1);
            }
        }
        
        // Assigning through the property runs HookStealthedValue on the server, and the SyncVar
        // hook runs it on clients.
        NetworkisStealthed = stealth;

        if (isStealthed)
        {
            if (!stealthInvincible)
            {
                StartInvulnerable();
                stealthInvincible = true;
            }
        }
        else
        {
            if (stealthInvincible)
            {
                StopInvulnerable();
                stealthInvincible = false;
            }
        }
    }

    /// <summary>
    /// Runs on every peer when isStealthed changes. It hides or shows the shadow and body sprite,
    /// and leaves a silhouette of the current sprite, flagged with the new state, at the boss
    /// position.
    /// </summary>
    void HookStealthedValue(bool oldValue, bool newValue)
    {
        // sprite에 이펙트 추가
        if (TopdownActor.Shadow) TopdownActor.Shadow.gameObject.SetActive(!newValue);
        if (TopdownActor.bodyRenderer) TopdownActor.bodyRenderer.enabled = !newValue;

        if (newValue)
        {
            var sil = Instantiate(stealthSilhouettePrefab, transform.position, Quaternion.identity);
            sil.Initialize(TopdownActor.bodyRenderer.sprite, newValue, transform.localScale);
            
            if (!stealthSound.IsNull)
            {
                FMODUnity.RuntimeManager.PlayOneShot(stealthSound, transform.position);
            }
        }
        else
        {
            var sil = Instantiate(stealthSilhouettePrefab, transform.position, Quaternion.identity);
            sil.Initialize(TopdownActor.bodyRenderer.sprite, newValue, transform.localScale);
            
            if (!stealthEndSound.IsNull)
            {
                FMODUnity.RuntimeManager.PlayOneShot(stealthEndSound, transform.position);
            }
        }
    }

    [Server]
    public PantherRogueKingShadow CreateShadow(Vector3 position)
    {
        // The shadow spawns on the boss and gets its destination from targetPos; it is tracked so
        // a cancel can destroy it.
        var instance = Instantiate(shadowPrefab, transform.position, Quaternion.identity);

        instance.targetPos = position;
        instance.owner = this;

        NetworkServer.Spawn(instance.gameObject);

        shadowList.Add(instance);
        return instance;
    }

    public void DestroyShadow(PantherRogueKingShadow instance)
    {
        // A null instance is ignored; a shadow not in shadowList is still destroyed on the
        // network.
        if (instance == null) return;
        NetworkServer.Destroy(instance.gameObject);

        if (shadowList.Contains(instance))
        {
            shadowList.Remove(instance);
        }
    }

    [Server]
    public void RandomDagger(Vector3 targetPosition)
    {
        // Unlike the other patterns, this does not change patternState or steeringSpeed; only the
        // animation trigger and warnings are sent.
        randomDaggerTargetPosition = targetPosition;
        sharedCB.Clear();
        RpcRandomDagger();

        // Arc함수 추적
        var randomDaggerDirection = targetPosition - transform.position;
        // The warning angle is worked out once on the server and sent, so every client draws the
        // lines toward the same target.
        RpcCreateRandomDaggerWarning(BratavexUtility.GetAngle(randomDaggerDirection));
    }

    [ClientRpc]
    private void RpcRandomDagger()
    {
        randomDaggerAnimationTriggerClientside.SetValue(true);
    }

    [ClientRpc]
    private void RpcCreateRandomDaggerWarning(float angle)
    {
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this) == true)
        {
            // Five 15-unit lines at -40, -20, 0, 20 and 40 degrees around the target angle. They
            // are not kept in any list, so OnRpcCancelCurrentAction does not remove them.
            for (float a = -40f; a <= 40f; a += 20f)
            {
                var line = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position,
                    transform.position + BratavexUtility.GetVector3FromAngle(angle + a) * 15f,
                    AOEWarningFactory.HostileWarningColor, 0.25f);
            }
        }
    }

    public void FireRandomDaggerAnimation()
    {
        if (isServer)
        {
            // Five daggers at the same five offsets as the warning lines, aimed at the stored
            // target position, at 0.75 standard damage with damage type None.
            float selfAngle = BratavexUtility.GetAngle(randomDaggerTargetPosition, transform.position);
            for (float ang = -40; ang <= 40f; ang += 20)
            {
                var dirVector = BratavexUtility.GetVector2FromAngle(selfAngle + ang) * 3f;
                var bullet = Bullet.Pool.Spawn(randomDaggerBulletPrefab,
                    transform.position, false,
                        EDamageFromType.None,
                        "", RequestStandardDamage() * 0.75f, 25, 3f, this,
                        GetHostileFactionLayers(EDamageFromType.None),
                    0.5f,
                    transform.position, transform.position + (Vector3)dirVector, sharedCB);
                bullet.speedScale = Random.Range(0f, 0.1f) + 0.9f;
            }
        }

        if (randomDaggerThrowSound.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(randomDaggerThrowSound, transform.position);
        }
    }

}
