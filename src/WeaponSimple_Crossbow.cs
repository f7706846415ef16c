/*
 * Runs a crossbow whose firing, ammo and reload logic all execute on the server inside Update,
 * while clients only mirror that state through SyncVars and hooks and play effects from
 * ClientRpcs. Holding the attack button sets isFiring. Each server frame then advances
 * fireIntervalTimer by a weight derived from stats, and when the interval passes one round is
 * spent, switching to a spare magazine or starting a reload once the magazine is empty. The reload
 * timer, the auto reload outside battle and the refills from critical hits in AddAmmo all write
 * the same counters: ammoInCurrentMagazine, remainingMagazineCount and currentMagazineCapacity.
 * SubAttackButtonDown spends MP on one of four special attacks chosen by specialAttackType.
 * Compressed ammo is used up by the next basic projectile, through the onBasicAttackCreated
 * subscription made in OnStartServer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using FMODUnity;

public class WeaponSimple_Crossbow : WeaponSimple
{
    /// <summary>
    /// Selects which branch SubAttackButtonDown takes, so each weapon instance has exactly one
    /// special behaviour; only IceBuff also drives client-side loop effects in Update.
    /// </summary>
    public enum ESpecialAttackType
    {
        FireBullet, FastReload, IceBuff, AmmoCompression
    }
    [Header("Fire Fx")]
    public GameObject[] basicAttackFx = new GameObject[0];
    public enum EWeaponWieldType
    {
        Single, Dual

    }
    public EWeaponWieldType weaponWieldType = EWeaponWieldType.Single;

    [Header("UI")]
    public UI_ReloadBar reloadBarPrefab = null;
    /// <summary>
    /// Created once in Awake as a child of this weapon and destroyed in OnDestroy; the SyncVar
    /// hooks and the client branch of Update push ammo and progress into it, and every use
    /// null-checks it because the prefab is optional.
    /// </summary>
    private UI_ReloadBar reloadBar = null;

    [Header("Magazine Capacity")]
    public int defaultMagazineCapacity = 6;
    [SyncVar(hook = "HookMagazineCapacity")]
    public int currentMagazineCapacity = 6;
    public int NetworkcurrentMagazineCapacity { get => currentMagazineCapacity; set { int old = currentMagazineCapacity; currentMagazineCapacity = value; if (old != value) HookMagazineCapacity(old, value); } }

    [Header("Magazine Count")]
    public int defaultMagazineCount = 1;
    [SyncVar(hook = "HookMagazineCount")]
    public int remainingMagazineCount = 0;
    public int NetworkremainingMagazineCount { get => remainingMagazineCount; set { int old = remainingMagazineCount; remainingMagazineCount = value; if (old != value) HookMagazineCount(old, value); } }
    [SyncVar(hook = "HookAmmoInCurrentMagazine")]
    public int ammoInCurrentMagazine = 0;
    public int NetworkammoInCurrentMagazine { get => ammoInCurrentMagazine; set { int old = ammoInCurrentMagazine; ammoInCurrentMagazine = value; if (old != value) HookAmmoInCurrentMagazine(old, value); } }

    [Header("Reload")]
    public GameObject reloadFx;
    [SyncVar]
    public float reloadTimer = 0f;
    public float NetworkreloadTimer { get => reloadTimer; set => reloadTimer = value; }
    [SyncVar(hook = "HookReloading")]
    public bool isReloading = false;
    public bool NetworkisReloading { get => isReloading; set { bool old = isReloading; isReloading = value; if (old != value) HookReloading(old, value); } }
    public float reloadTime = 2f;
    public EventReference reloadSound;
    public EventReference reloadCompleteSound;
    public Animator2D_Basic crossbowAnimator = null;
    public bool hasReloadingAnimation = false;
    public bool hasIceBuffTransformAnimation = false;
    /// <summary>
    /// Drives the TRANSFORMED animator states; the server sets it when the buff is cast, and on
    /// clients it is refreshed from the ICECROSSBOWBUFF stat on every iceLoopFxTimer tick.
    /// </summary>
    private bool isIceBuffTransformed = false;


    [Header("Animation")]
    public Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Round-robin index into basicAttackFx that is local to each client, advanced independently on
    /// every muzzle fx RPC that client receives.
    /// </summary>
    int currentBasicAttackFxIdx = 0;

    public ESpecialAttackType specialAttackType = ESpecialAttackType.FireBullet;
    [Header("Special Attack")]
    public int specialAttackCost = 10;
    /// <summary>
    /// When enabled, each special attack projectile gains 10 percent damage per stacked count. The
    /// count rises by one per special attack up to 5, loses one per continueBonusResetTimer tick on
    /// the server, and is cleared by any basic shot.
    /// </summary>
    public bool continueBonus = false;
    public int continueBonusCount = 0;
    public Timer continueBonusResetTimer = new Timer(1f);

    //Fast Reload
    private bool isFastReloading = false;
    public EventReference fastReloadSound;
    public GameObject fastReloadFx;
    [Header("Special Attack : Fast Reload")]
    public float fastReloadSpeed = 5f;

    //Ice Buff
    [Header("Special Attack : Ice Buff")]
    public NewWeaponFireData iceArrow;
    public CharacterBuff iceBuffPrefab;
    public EventReference iceBuffSound;
    public bool infiniteAmmoDuringBuff = false;
    public CharacterDebuff frostbiteDebuffPrefab;
    public GameObject iceBuffFxPrefab;
    public GameObject iceLoopFxObject;
    public SimpleAnimator2D iceSniperTransformFxAnimator = null;
    public Timer iceLoopFxTimer = new Timer(0.25f);
    /// <summary>
    /// Counts up on the server in Update until Check passes; OnInitialized sets its Ratio to 1 and
    /// casting the ice buff sets it to 0.
    /// </summary>
    public Timer iceBuffCoolDownTimer = new Timer(2f, false, false);

    //Ammo Compression
    [Header("Special Attack : Ammo Compression")]
    public EventReference ammoCompressionSound;
    public GameObject ammoCompressionFx;
    /// <summary>
    /// Kept only on the server: while true the magazine holds a single round and
    /// compressedAmmoCount records how many rounds were folded into it; the next basic projectile
    /// or any reload clears both.
    /// </summary>
    private bool hasCompressedAmmo = false;
    private int compressedAmmoCount = 0;

    [Header("Decrease speed while firing")]
    public float decreaseSpeed = 0.6f;
    private bool isSpeedDecreased = false;
    [SyncVar]
    public bool isFiring = false;
    public bool NetworkisFiring { get => isFiring; set => isFiring = value; }

    /// <summary>
    /// Advanced by Time.deltaTime times the attack speed weight on every server frame and polled
    /// with Update(0) while firing, so a larger weight shortens the real interval; its time also
    /// scales AttackWeightPerSwing.
    /// </summary>
    public Timer fireIntervalTimer = new Timer(0.08f);

    [Header("Crossbow MG")]
    private float crossbowMGBonus = 0;

    [Header("Hold To Attack")]
    private bool isAttackButtonDown = false;

    [Header("Auto Reload")]
    private float autoReloatTimer = 0;

    [Header("Lightning Arrow")]
    public NewWeaponFireData lightningArrow = null;
    public CharacterDebuff electricDebuffPrefab = null;

    [Header("Add Ammo When Critical")]
    private float addAmmoWhenCritiaclTimer = 0;

    [Header("Mini Drone")]
    public bool useMiniDrone = false;
    public NewWeaponFireData enhancedMiniDroneAttack;

    /// <summary>
    /// Used in OnSpecialAttackCreated: each point of max MP above 50 adds this many percent, so 80
    /// max MP at the default 2 gives (80 - 50) * 2 = 60 percent.
    /// </summary>
    public float miniDroneAddDamagePercentPerMP = 2f;

    /// <summary>
    /// Scales the base weight by the fire interval relative to 0.33 s, so the default 0.08 s
    /// interval gives about 0.24 of the base weight per shot.
    /// </summary>
    public  override float AttackWeightPerSwing { get => base.AttackWeightPerSwing * (fireIntervalTimer.time / 0.33f); }
    /// <summary>
    /// Starts from specialAttackCost, or 3 with the mini drone, removes the
    /// SPECIALATTACKCOSTREDUCTION stat as a percentage and truncates; a cost of 10 with 25 percent
    /// off gives 7.5, returned as 7. A reduction above 100 percent clamps to zero.
    /// </summary>
    public  int SpecialAttackCost
    {
        get
        {
            int cost = specialAttackCost;
            if (useMiniDrone)
            {
                cost = 3;
            }
            float costReduction = cost - cost * (Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION")/100f);
            if(costReduction < 0)
            {
                costReduction = 0;
            }
            return (int)costReduction;
        }
    }
    public override bool CanCast { get => isFiring == false; }
    public override Vector3 FirePosition_SpecialAttack()
    {
        return FirePosition();
    }
    public override Vector3 FirePosition_DashAttack()
    {
        return Networkowner.transform.position;
    }

    /// <summary>
    /// With the mini drone, returns enhancedMiniDroneAttack once max MP exceeds the PLAYERDEFAULTMP
    /// constant by more than 100; otherwise, or when there is no owner or avatar, it falls back to
    /// the base lookup for idx.
    /// </summary>
    public override NewWeaponFireData GetSpecialAttack(int idx)
    { 
        if(useMiniDrone && Networkowner && Networkowner.unitAvatar)
        {
            int basicMaxMp = KeywordDatabase.GetConstValue("PLAYERDEFAULTMP");
            int currentMaxMp = Networkowner.unitAvatar.MaxMp;
            if (Mathf.Max(0, currentMaxMp - basicMaxMp) > 100)
            {
                return enhancedMiniDroneAttack;
            }
        }
        return base.GetSpecialAttack(idx);
    }
    protected override void Awake()
    {
        base.Awake();
        // Keeps a bar that is already assigned; without a prefab the weapon runs with no reload
        // bar at all.
        if (!reloadBar&&reloadBarPrefab){
            reloadBar = GameObject.Instantiate<UI_ReloadBar>(reloadBarPrefab, transform);
        }
    }
    /// <summary>
    /// Builds the crossbow's own animation state graph. The criteria are lambdas, so they read
    /// attackAnimationTrigger, isReloading and isIceBuffTransformed live each time the animator
    /// evaluates them.
    /// </summary>
    void Start()
    {
        if (crossbowAnimator)
        {
            List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>() {
                new FSMTransitionMetadata("IDLE", "FIRE", new FSMTransitionCriteria(()=>{ return attackAnimationTrigger.IsTriggered(); })),
                new FSMTransitionMetadata("FIRE", "FIRE", new FSMTransitionCriteria(()=>{ return attackAnimationTrigger.IsTriggered(); })),
                new FSMTransitionMetadata("FIRE", "IDLE", new FSMTransitionCriteria(()=>{ return true; }), true)
            };
            if (hasReloadingAnimation)
            {
                // EMPTY holds for the whole reload and RELOAD plays once isReloading clears, so
                // the reload animation runs when the reload finishes, not when it starts.
                transitions.Add(new FSMTransitionMetadata("IDLE", "EMPTY", new FSMTransitionCriteria(()=> { return isReloading; })));
                transitions.Add(new FSMTransitionMetadata("EMPTY", "RELOAD", new FSMTransitionCriteria(()=> { return !isReloading; })));
                transitions.Add(new FSMTransitionMetadata("RELOAD", "IDLE", new FSMTransitionCriteria(()=>{ return true; }), true));
            }
            if (hasIceBuffTransformAnimation)
            {
                // The transformed states mirror IDLE and FIRE, and the transform can be left only
                // from TRANSFORMED_IDLE, so a transform that ends mid-fire first waits for the
                // fire state to return to idle.
                transitions.Add(new FSMTransitionMetadata("IDLE", "TRANSFORMED_IDLE", new FSMTransitionCriteria(()=>{return isIceBuffTransformed; })));
                transitions.Add(new FSMTransitionMetadata("TRANSFORMED_IDLE", "IDLE", new FSMTransitionCriteria(()=>{return !isIceBuffTransformed; })));
                transitions.Add(new FSMTransitionMetadata("TRANSFORMED_IDLE", "TRANSFORMED_FIRE", new FSMTransitionCriteria(()=> { return attackAnimationTrigger.IsTriggered(); })));
                transitions.Add(new FSMTransitionMetadata("TRANSFORMED_FIRE", "TRANSFORMED_FIRE", new FSMTransitionCriteria(()=> { return attackAnimationTrigger.IsTriggered(); })));
                transitions.Add(new FSMTransitionMetadata("TRANSFORMED_FIRE", "TRANSFORMED_IDLE", new FSMTransitionCriteria(()=> { return true; }), true));
            }
            crossbowAnimator.SetTransition(transitions);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (reloadBar){
            Destroy(reloadBar.gameObject);
            reloadBar = null;
        }
    }

    /// <summary>
    /// Runs on both sides: the server block owns all gameplay state, and the client block only
    /// positions the reload bar and toggles the ice effects, so a host runs both blocks in the same
    /// frame.
    /// </summary>
    void Update()
    {
        addAmmoWhenCritiaclTimer -= Time.deltaTime;
        if (isServer)
        {
            // The cooldown advances only while it is not yet ready, so it stops counting once
            // Check passes.
            if (!iceBuffCoolDownTimer.Check())
            {
                iceBuffCoolDownTimer.AddTimer(Time.deltaTime);
            }
            // Each time the reset timer elapses one stack is removed, so stacks fall off one at a
            // time rather than all at once.
            if (continueBonusCount > 0 && continueBonusResetTimer.Update(Time.deltaTime))
            {
                continueBonusCount--;
            }
            // Trims spare magazines when the CROSSBOWADDITIONALMAGAZINE stat drops: with default
            // 1, a stat falling from 2 to 0 cuts a count of 3 down to 1.
            int additionalMagazine = Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWADDITIONALMAGAZINE");
            int maxAdditionalMagazine = defaultMagazineCount + additionalMagazine;
            if(remainingMagazineCount > maxAdditionalMagazine)
            {
                //Remove Additional Magazine
                NetworkremainingMagazineCount = maxAdditionalMagazine;

            }
            // Capacity follows CROSSBOWAMMO every frame. A smaller capacity also trims the current
            // magazine, while a larger one leaves it partly filled until the next switch or
            // reload.
            int magazineCapacity = defaultMagazineCapacity + Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWAMMO");
            if (magazineCapacity != currentMagazineCapacity)
            {
                //Magazine Size Changed
                NetworkcurrentMagazineCapacity = magazineCapacity;
                if (ammoInCurrentMagazine > currentMagazineCapacity)
                {
                    NetworkammoInCurrentMagazine = currentMagazineCapacity;
                }
            }
            // Base weight is 1 while the owner can move and is alive, otherwise 0; the stat terms
            // below are then added to either base.
            float atkSpeedWeight;
            if (Networkowner.unitAvatar.CanMove && !Networkowner.unitAvatar.IsDead)
            {
                atkSpeedWeight = 1f;
            }
            else
            {
                atkSpeedWeight = 0f;
            }
            if (Networkowner)
            {
                
                // The slow applies only while actually firing, so reloading, being unable to move
                // or dying lifts it even if the button is still held.
                if (isFiring && Networkowner.unitAvatar.CanMove && !Networkowner.unitAvatar.IsDead && !isReloading)
                {
                    if (!isSpeedDecreased)
                    {
                        // Relative adjustment, so other effects on localMoveSpeedMultiplier are
                        // preserved; with the default 0.6 a multiplier of 1 becomes 0.4.
                        Networkowner.unitAvatar.NetworklocalMoveSpeedMultiplier = Networkowner.unitAvatar.localMoveSpeedMultiplier - decreaseSpeed;
                        isSpeedDecreased = true;
                    }
                    if (Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWMG")>0)
                    {
                        crossbowMGBonus += Time.deltaTime * 0.665f;
                        if (crossbowMGBonus > 0.6f)
                        {
                            crossbowMGBonus = 0.6f;
                        }
                    }
                }
                else
                {
                    if (isSpeedDecreased)
                    {
                        Networkowner.unitAvatar.NetworklocalMoveSpeedMultiplier = Networkowner.unitAvatar.localMoveSpeedMultiplier + decreaseSpeed;
                        isSpeedDecreased = false;
                    }
                    crossbowMGBonus = 0;
                }
                // Worked example: an owner who can move, with ATTACKSPEED 20 and the full MG
                // bonus, gets 1 + 0.2 + 0.6 = 1.8, so the 0.08 s interval fires about every 0.044
                // s.
                atkSpeedWeight += (Networkowner.unitAvatar.GetCustomStatUnsafe("ATTACKSPEED")) / 100f + crossbowMGBonus;

                //이동속 증가만큼 공격속도 증가
                if (Networkowner.unitAvatar.GetCustomStatUnsafe("MOVESPEEDTOATTACKSPEED") > 0)
                {
                    // Only the part of moveSpeedMultiplier above 1 is converted, one for one, so
                    // 1.3 adds 0.3 weight and a slowdown adds nothing.
                    float tempMoveSpeed = Networkowner.unitAvatar.moveSpeedMultiplier - 1;
                    if (tempMoveSpeed > 0)
                    {
                        atkSpeedWeight += tempMoveSpeed;
                    }
                }

                // ICEBUFF_DECREASEATTACKSPEED is a percentage taken off the weight, so 30 removes
                // 0.3.
                int decreaseAtkSpeed = Networkowner.unitAvatar.GetCustomStatUnsafe("ICEBUFF_DECREASEATTACKSPEED");
                if (decreaseAtkSpeed > 0)
                {
                    atkSpeedWeight -= decreaseAtkSpeed/100f;
                }
            }
            // Advanced on every server frame whether or not the crossbow is firing; only the
            // firing branch below polls it.
            fireIntervalTimer.AddTimer(Time.deltaTime * atkSpeedWeight);
            if (isReloading)
            {
                // Reload speed is 1, or fastReloadSpeed during a fast reload, plus
                // CROSSBOWRELOADSPEED as a percentage. A fast reload at 5 with a stat of 20 runs
                // at 5.2, finishing the default 2 s reloadTime in about 0.38 s.
                float reloadSpeedMultiplier = 1f;
                if (isFastReloading)
                {
                    reloadSpeedMultiplier = fastReloadSpeed;
                }
                reloadSpeedMultiplier += Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWRELOADSPEED") * 0.01f;
                NetworkreloadTimer = reloadTimer + Time.deltaTime * reloadSpeedMultiplier;

                if (reloadTimer >= reloadTime)
                {
                    // Reload Complete
                    NetworkreloadTimer = 0;
                    // Completion refills both the current magazine and the full spare count, using
                    // the additionalMagazine value read earlier in this frame.
                    NetworkammoInCurrentMagazine = currentMagazineCapacity;
                    NetworkremainingMagazineCount = defaultMagazineCount + additionalMagazine;
                    NetworkisReloading = false;
                    isFastReloading = false;
                    RpcReloadComplete();
                }
            }
            else if (isFiring)
            {
                // A shot goes out only when no other weapon swing is active and the timer reports
                // its interval has passed; Update(0) adds no further time.
                if (Networkowner.currentWeaponSwing == -1 && fireIntervalTimer.Update(0))
                {
                    // Refreshes the attack direction from the client-side aim on every shot, so
                    // held fire follows the cursor.
                    Networkowner.SetAttackDirection((Vector2)Networkowner.aimedPositionClientside);

                    if (ammoInCurrentMagazine > 0)
                    {
                        bool consumeAmmo = true;
                        Vector3 attackDirection = Networkowner.attackDirection;
                        if (Networkowner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF") > 0)
                        {
                            // The ice buff path fires iceArrow. With infiniteAmmoDuringBuff no
                            // round is spent; otherwise the last round uses fire effect 1, because
                            // with capacity 6 and 1 round left, 1 % 6 = 1.
                            int buffStateFireEffectId = 0;
                            if (infiniteAmmoDuringBuff)
                            {
                                consumeAmmo = false;
                            }
                            else if (ammoInCurrentMagazine % currentMagazineCapacity == 1)
                            {
                                buffStateFireEffectId = 1;
                            }
                            Networkowner.BeginAttackAnimationFullyManual(buffStateFireEffectId);
                            Networkowner.CreateBasicAttackSwingFullyManual(iceArrow, buffStateFireEffectId, attackDirection, 1);
                            Networkowner.EndAttackAnimationFullyManual();

                            RpcCreateBasicAttackFx_Ice();
                        }
                        else
                        {
                            // Same last-round rule; with a capacity of 1 the remainder is always
                            // 0. LIGHTNINGCROSSBOW is a percent chance: Random.Range(0, 100)
                            // yields 0 to 99, so a stat of 25 fires lightningArrow a quarter of
                            // the time, and 100 or more always does.
                            int fireEffectId = ammoInCurrentMagazine % currentMagazineCapacity == 1 ? 1 : 0;
                            int lightningProb = Networkowner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW");
                            Networkowner.BeginAttackAnimationFullyManual(fireEffectId);
                            if (UnityEngine.Random.Range(0, 100) < lightningProb)
                            {
                                Networkowner.CreateBasicAttackSwingFullyManual(lightningArrow, fireEffectId, attackDirection, 0);
                                RpcCreateBasicAttackFx_Lightning();
                            }
                            else
                            {
                                Networkowner.CreateBasicAttackSwing_ManualDirection(fireEffectId, attackDirection);
                                RpcCreateBasicAttackFx(fireEffectId);
                            }
                            Networkowner.EndAttackAnimationFullyManual();
                        }
                        if (consumeAmmo)
                        {
                            NetworkammoInCurrentMagazine--;
                        }
                        // Any basic shot clears the stacking bonus of special attacks and the idle
                        // count for auto reload.
                        continueBonusCount = 0;
                        RpcCreateBasicAttackFx(Networkowner.shoulder.swingPoint.position, attackDirection);
                        autoReloatTimer = 0f;
                    }
                    // Checked even when no shot was fired, so holding fire on an empty magazine
                    // also swaps or reloads. With a count of 3 and capacity 6, the count becomes 2
                    // and ammo becomes 6 with no reload time.
                    if (ammoInCurrentMagazine <= 0)
                    {
                        if (remainingMagazineCount > 1)
                        {
                            NetworkremainingMagazineCount = remainingMagazineCount - 1;
                            NetworkammoInCurrentMagazine = currentMagazineCapacity;
                        }
                        else
                        {
                            // ReloadOnServer ignores the call while a reload is already running,
                            // so reaching this on every frame of an empty magazine is harmless.
                            ReloadOnServer();
                        }
                    }
                }
            }
            else
            {
                // Auto reload requires no compressed ammo, an owner out of battle, and either a
                // partial magazine or a missing spare; compressed ammo blocks it, so the
                // compression is not lost to a reload.
                if (hasCompressedAmmo==false&&Networkowner && Networkowner.unitAvatar&& Networkowner.unitAvatar.IsInBattle==false && (ammoInCurrentMagazine < currentMagazineCapacity || remainingMagazineCount < defaultMagazineCount + additionalMagazine))
                {
                    autoReloatTimer += Time.deltaTime;
                }
                else
                {
                    autoReloatTimer = 0f;
                }
                if (autoReloatTimer >= 1.5f)
                {
                    autoReloatTimer = 0;
                    ReloadOnServer();
                }
            }
        }
        if (isClient)
        {
            if (reloadBar && Networkowner)
            {
                // Places the bar at a fixed offset below the owner and refreshes the progress
                // ratio from the synced timer on every client frame.
                reloadBar.transform.position = Networkowner.transform.position + new Vector3(0, -0.46875f);
                reloadBar.reloadRatio = reloadTimer / reloadTime;
            }
            if(specialAttackType==ESpecialAttackType.IceBuff)
            {
                // The stat is polled only on each iceLoopFxTimer interval, 0.25 s by default, so
                // the loop fx and the transform flag can lag the buff by up to that long.
                if (iceLoopFxTimer.Update(Time.deltaTime)&& Networkowner && Networkowner.unitAvatar)
                {
                    int iceBuffState = Networkowner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF");
                    if (iceLoopFxObject)
                    {
                        iceLoopFxObject.SetActive(iceBuffState>0);
                    }
                    isIceBuffTransformed = iceBuffState > 0;
                }
            }
        }
    }
    /// <summary>
    /// Resumes fire while the button is still held but firing has stopped, for example once a swing
    /// that blocked AttackButtonDown has ended or movement has returned.
    /// </summary>
    void LateUpdate()
    {
        if (isServer && isAttackButtonDown && !isFiring && Networkowner.currentWeaponSwing == -1 && Networkowner.unitAvatar.CanMove)
        {
            NetworkisFiring = true;
            if (Networkowner)
            {
                Networkowner.NetworkattackDirectionAiming = true;
            }
        }
    }

    /// <summary>
    /// Refill on the server used by critical hits. A full magazine makes the amount a new magazine:
    /// the count goes up by one and the current magazine is set to the amount, but only below the
    /// spare limit. Otherwise the amount is added to the current magazine, so 5 + 3 gives 8 with
    /// capacity 6.
    /// </summary>
    public void AddAmmo(int amount)
    {
        if (ammoInCurrentMagazine >= currentMagazineCapacity)
        {
            int additionalMagazine = Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWADDITIONALMAGAZINE");
            if (remainingMagazineCount < defaultMagazineCount + additionalMagazine)
            {
                NetworkremainingMagazineCount = remainingMagazineCount + 1;
                NetworkammoInCurrentMagazine = amount;
            }
        }
        else
        {
            NetworkammoInCurrentMagazine = ammoInCurrentMagazine + amount;
        }
        // Ammo that arrives during a reload ends the reload at once, without the full refill that
        // completion would give.
        if (isReloading)
        {
            NetworkreloadTimer = 0;
            isFastReloading = false;
            NetworkisReloading = false;
        }
    }
    protected override void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        base.OnAttack_Basic(victim, damage, projectile);
        if (Networkowner)
        {
            //Electric Bullet
            if (Networkowner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW") > 0)
            {
                UnitAvatar victimUnitAvatar = victim as UnitAvatar;
                // This return also skips the critical refill and both debuffs below, so while
                // LIGHTNINGCROSSBOW is active a victim that is not an avatar, or is a Dummy,
                // triggers none of them.
                if (victimUnitAvatar==null|| victimUnitAvatar.monsterType == EMonsterType.Dummy)
                {
                    return;
                }

                if (projectile)
                {
                    Bullet bullet = projectile as Bullet;
                    // Only bullets with chain lightning feed the DARKCLOUD combo, adding
                    // LIGHTNINGCROSSBOW_CLOUD clouds, and only while that combo exists and is
                    // enabled.
                    if (bullet != null && bullet.turnOnChainLightning== true)
                    {
                        //Make Cloud when using lightning                
                        int cloudCount = Networkowner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW_CLOUD");
                        if (Networkowner.unitAvatar.Inventory)
                        {
                            ComboEffectBase cloudEffectBase = Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
                            if (cloudEffectBase != null&&cloudEffectBase.isEnabled)
                            {
                                ComboEffect_DarkCloud cloudEffect = cloudEffectBase as ComboEffect_DarkCloud;
                                if (cloudEffect!=null)
                                {
                                    cloudEffect.AddCloud(cloudCount);
                                }
                            }
                        }
                    }
                }
            }
            //Critical Ammo
            if (damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0)
            {
                int ammoCount = Networkowner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
                if (ammoCount > 0)
                {
                    AddAmmo(ammoCount);
                    addAmmoWhenCritiaclTimer = 0.05f;
                }
            }
            // Applies the electric debuff only to hits whose projectile carries the ELECTRICARROW
            // swing id.
            if (electricDebuffPrefab != null && projectile.swingId == "ELECTRICARROW")
            {
                UnitAvatar victimUnitAvatar = victim as UnitAvatar;
                if (victimUnitAvatar!=null)
                {
                    victimUnitAvatar.ApplyDebuff(electricDebuffPrefab, Networkowner.unitAvatar);
                }
            }
            // Frostbite is applied on every basic hit against an avatar while the ICECROSSBOWBUFF
            // stat is positive.
            if(frostbiteDebuffPrefab!=null && Networkowner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF") > 0)
            {
                UnitAvatar victimUnitAvatar = victim as UnitAvatar;
                if (victimUnitAvatar != null)
                {
                    victimUnitAvatar.ApplyDebuff(frostbiteDebuffPrefab, Networkowner.unitAvatar);
                }
            }
        }
    }
    /// <summary>
    /// Dash and special hits share the critical refill but lock it out for 0.2 s instead of 0.05 s.
    /// </summary>
    protected override void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        base.OnAttack_Dash(victim, damage, projectile);
        //Critical Ammo
        if (Networkowner && damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0)
        {
            int ammoCount = Networkowner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
            if (ammoCount > 0)
            {
                AddAmmo(ammoCount);
                addAmmoWhenCritiaclTimer = 0.2f;
            }
        }
    }
    protected override void OnAttack_Special(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        base.OnAttack_Special(victim, damage, projectile);
        //Critical Ammo
        if (Networkowner && damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0)
        {
            int ammoCount = Networkowner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
            if (ammoCount > 0)
            {
                AddAmmo(ammoCount);
                addAmmoWhenCritiaclTimer = 0.2f;
            }
        }
    }

    /// <summary>
    /// Seeds the bar with the synced values present when the client starts; after that the SyncVar
    /// hooks keep it current.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        if (reloadBar)
        {
            reloadBar.SetMagazineCapacity(currentMagazineCapacity);
            reloadBar.SetMagazineCount(remainingMagazineCount);
            reloadBar.SetAmmoInCurrentMagazine(ammoInCurrentMagazine);
        }
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Subscribed only on the server, matching the unsubscribe in OnStopServer, because
        // compressed ammo is tracked only there.
        onBasicAttackCreated += OnBasicAttackCreated;
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        onBasicAttackCreated -= OnBasicAttackCreated;
        // Removes the compression HUD icon in case the server stops while ammo is compressed.
        Networkowner.unitAvatar.DestroyEffectHUD("AmmoCompressed");
    }
    /// <summary>
    /// Resets to a full default magazine and the default spare count; the stat bonuses to capacity
    /// and spares are applied afterwards by the server Update. Capacity is read back from the field
    /// that was just set.
    /// </summary>
    protected override void OnInitialized(WeaponControllerSimple controller)
    {
        base.OnInitialized(controller);
        NetworkcurrentMagazineCapacity = defaultMagazineCapacity;
        NetworkammoInCurrentMagazine = currentMagazineCapacity;
        NetworkremainingMagazineCount = defaultMagazineCount;
        iceBuffCoolDownTimer.Ratio = 1;
    }

    

    /// <summary>
    /// Stops firing and undoes the slow as Update's else branch does, and also forgets the held
    /// button so LateUpdate cannot resume fire.
    /// </summary>
    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        if (isSpeedDecreased)
        {
            Networkowner.unitAvatar.NetworklocalMoveSpeedMultiplier = Networkowner.unitAvatar.localMoveSpeedMultiplier + decreaseSpeed;
            isSpeedDecreased = false;
        }
        crossbowMGBonus = 0;
        NetworkisFiring = false;
        if (Networkowner)
        {
            Networkowner.NetworkattackDirectionAiming = false;
        }
        isAttackButtonDown = false;

    }

    /// <summary>
    /// The held button is recorded before the swing check, so a press during an active swing still
    /// starts fire through LateUpdate once the swing ends.
    /// </summary>
    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        isAttackButtonDown = true;
        if (Networkowner.currentWeaponSwing != -1)
        {
            return;
        }

        // Only a dashAttack value of 1 with a dash attack available triggers the dash animation;
        // any other value starts normal fire.
        if (dashAttack > 0 && isDashAttackAvailable >= 1 && dashAttack == 1)
        {
            //순간이동하고 공격하기
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
        }
        else
        {
            NetworkisFiring = true;
            if (Networkowner)
            {
                Networkowner.NetworkattackDirectionAiming = true;
            }
        }
    }

    public override void AttackButtonUp()
    {
        base.AttackButtonUp();
        NetworkisFiring = false;
        isAttackButtonDown = false;
        if (Networkowner)
        {
            Networkowner.NetworkattackDirectionAiming = false;
        }
    }
    /// <summary>
    /// Checks special attacks in order: no active swing, no second compression, enough MP, then
    /// dispatch on specialAttackType. A null connectionToClient means the owner has no remote
    /// connection, so warnings are spawned locally instead of sent by TargetRpc.
    /// </summary>
    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();
        if (Networkowner.currentWeaponSwing != -1)
        {
            return;
        }
        if (specialAttackType == ESpecialAttackType.AmmoCompression && hasCompressedAmmo)
        {

            if (connectionToClient == null)
            {
                LocalCompressedAmmoWarning();
            }
            else
            {
                TargetAlreadyCompressedAmmoWarning(connectionToClient);
            }
            return;
        }
        if (Networkowner.unitAvatar.MP < SpecialAttackCost)
        {
            if (connectionToClient == null)
            {
                UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
                return;
            }
            TargetMpWarning(connectionToClient);


            return;
        }
        if (specialAttackType == ESpecialAttackType.FireBullet)
        {
            // The cost is read once, so the MP spent and the value passed to the animation always
            // match.
            int specialAttackCost = this.SpecialAttackCost;
            Networkowner.unitAvatar.UseMp(specialAttackCost);
            Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(specialAttackCost);
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);

            if (useMiniDrone)
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 1);
            }
            else
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 0);
            }
        }
        else if (specialAttackType == ESpecialAttackType.FastReload)
        {
            if (isFastReloading)
            {
                return;
            }
            //어차피 탄창이 다찼으면 리로드 취소
            int additionalMagazine = Networkowner.unitAvatar.GetCustomStatUnsafe("CROSSBOWADDITIONALMAGAZINE");
            if (ammoInCurrentMagazine >= currentMagazineCapacity && remainingMagazineCount >= defaultMagazineCount + additionalMagazine)
            {
                return;
            }
            Networkowner.unitAvatar.UseMp(SpecialAttackCost);
            RpcFastReload();
            // The flag is set before ReloadOnServer, so the next Update already uses
            // fastReloadSpeed. If a normal reload is already running, ReloadOnServer returns early
            // and that reload speeds up instead.
            isFastReloading = true;
            ReloadOnServer();
        }
        else if (specialAttackType == ESpecialAttackType.IceBuff)
        {
            // Casting needs a ready cooldown and a buff prefab; MP is spent only when both hold,
            // and the cooldown then restarts from zero.
            if (iceBuffCoolDownTimer.Check() && iceBuffPrefab)
            {
                RpcCreateIceBuffFx();
                Networkowner.unitAvatar.UseMp(SpecialAttackCost);
                Networkowner.unitAvatar.ApplyBuff<CharacterBuff>(iceBuffPrefab, 1, null, true);
                isIceBuffTransformed= true;
                iceBuffCoolDownTimer.Ratio = 0;
            }
        }
        else if (specialAttackType == ESpecialAttackType.AmmoCompression)
        {
            if (isReloading)
            {
                return;
            }
            else if (hasCompressedAmmo == false)
            {
                // Compression needs at least two rounds: with 5 loaded, 4 are stored and the
                // magazine drops to 1, and the next basic projectile gains 4 times the
                // ammoCompressionDamageBonus constant.
                if (ammoInCurrentMagazine > 1)
                {
                    RpcCreateAmmoCompressionFx();
                    Networkowner.unitAvatar.UseMp(SpecialAttackCost);
                    hasCompressedAmmo = true;
                    compressedAmmoCount = ammoInCurrentMagazine - 1;
                    NetworkammoInCurrentMagazine = 1;
                    Networkowner.unitAvatar.CreateEffectHUD("AMMO_COMPRESSED", "AmmoCompressed");
                    Networkowner.unitAvatar.SetEffectHUDValue("AmmoCompressed", compressedAmmoCount.ToString());

                }
                else
                {
                    if (connectionToClient == null)
                    {
                        LocalNoAmmoWarning();
                    }
                    else
                    {
                        TargetNoAmmoWarning(connectionToClient);
                    }

                }
            }
        }
    }
    public override bool HasReloadInput { get => true; }
    public override void ReloadButtonDown()
    {
        base.ReloadButtonDown();
        ReloadOnServer();
    }
    /// <summary>
    /// Starts a reload only by raising the synced flag; the timing runs in Update. Starting a
    /// reload discards compressed ammo and its HUD, and because of the early return RpcReload is
    /// always sent false here.
    /// </summary>
    void ReloadOnServer()
    {
        if (isReloading)
        {
            return;
        }
        RpcReload(isReloading);
        NetworkisReloading = true;
        if (hasCompressedAmmo)
        {
            hasCompressedAmmo = false;
            compressedAmmoCount = 0;
            Networkowner.unitAvatar.DestroyEffectHUD("AmmoCompressed");
        }
    }



    #region Ammo
    [TargetRpc]
    void TargetMpWarning(NetworkConnectionToClient conn)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
    }

    [TargetRpc]
    void TargetAlreadyCompressedAmmoWarning(NetworkConnectionToClient conn)
    {
        LocalCompressedAmmoWarning();
    }
    void LocalCompressedAmmoWarning()
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Already Compressed!", new Color(0.7f, 0.25f, 0, 1));
    }
    [TargetRpc]
    void TargetNoAmmoWarning(NetworkConnectionToClient conn)
    {
        LocalNoAmmoWarning();
    }
    void LocalNoAmmoWarning()
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("No Ammo!", Color.gray);
    }
    #endregion

    #region ByIceBuff
    [ClientRpc]
    void RpcCreateIceBuffFx()
    {
        if (!iceBuffSound.IsNull && Networkowner)
        {
            RuntimeManager.PlayOneShot(iceBuffSound, Networkowner.transform.position);
        }
        if (iceBuffFxPrefab && mainWeaponBody)
        {
            SpriteFx.Pool.Spawn(iceBuffFxPrefab, mainWeaponBody.transform.position);
        }
        // Re-enables the transform animator if it is hidden and restarts it through ResetIdx, so
        // every cast replays it.
        if (iceSniperTransformFxAnimator)
        {
            if (!iceSniperTransformFxAnimator.gameObject.activeSelf)
            {
                iceSniperTransformFxAnimator.gameObject.SetActive(true);
            }
            iceSniperTransformFxAnimator.ResetIdx();
        }
    }




    #endregion
    #region ByAmmoCompression
    [ClientRpc]
    void RpcCreateAmmoCompressionFx()
    {
        if (!ammoCompressionSound.IsNull&& Networkowner)
        {
            RuntimeManager.PlayOneShot(ammoCompressionSound, Networkowner.transform.position);
        }
        if (ammoCompressionFx&& mainWeaponBody)
        {
            SpriteFx.Pool.Spawn(ammoCompressionFx, mainWeaponBody.transform.position);
        }
        
    }
    #endregion
    /// <summary>
    /// Stacking uses the count before it is incremented, so successive special attacks gain 0, 10,
    /// 20, 30, 40, 50, then 50 percent, and each one restarts the decay timer.
    /// </summary>
    protected override void OnSpecialAttackCreated(int idx, ProjectileBase projectile)
    {
        base.OnSpecialAttackCreated(idx, projectile);
        if (continueBonus)
        {
            if (projectile)
            {
                projectile.additionalDamagePercent += continueBonusCount * 10;
                continueBonusCount++;
                if (continueBonusCount > 5)
                {
                    continueBonusCount = 5;
                }
                continueBonusResetTimer.SetTimer(0);
            }
        }

        // Mini Drone
        if (useMiniDrone && projectile && Networkowner)
        {
            // The 50 here is independent of the PLAYERDEFAULTMP constant that GetSpecialAttack
            // uses for its threshold.
            int basicMaxMp = 50; //캐릭터 기본 MP
            int currentMaxMp = Networkowner.unitAvatar.MaxMp;
            float baseDamageBonus = Mathf.Max(0, currentMaxMp - basicMaxMp) * miniDroneAddDamagePercentPerMP;
            projectile.additionalDamagePercent += baseDamageBonus;
        }
    }

    #region Rpc

    [ClientRpc]
    void RpcCreateBasicAttackFx(int fireId)
    {
        // A fireId of -1 creates no effect.
        if (fireId == -1)
        {
            return;
        }

        CreateBasicAttackSwingFx(fireId);
    }
    [ClientRpc]
    void RpcCreateBasicAttackFx_Lightning()
    {
        if (!lightningArrow)
        {
            return;
        }
        CreateBasicAttackSwingFxFullyManual(lightningArrow);
    }
    [ClientRpc]
    void RpcCreateBasicAttackFx_Ice()
    {
        if (!iceArrow)
        {
            return;
        }
        CreateBasicAttackSwingFxFullyManual(iceArrow);
    }
    /// <summary>
    /// Sent on the unreliable channel, so a dropped message loses only this muzzle flash and that
    /// client's attack animation trigger.
    /// </summary>
    [ClientRpc(channel = Channels.Unreliable)]
    void RpcCreateBasicAttackFx(Vector2 pos, Vector2 attackDirection)
    {
        if (weaponWieldType == EWeaponWieldType.Dual)
        {
            if (basicAttackFx.Length >= 2)
            {
                SpriteFx.Pool.Spawn(basicAttackFx[0], (Vector3)(pos + UnityEngine.Random.insideUnitCircle * 0.125f)).SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(attackDirection)));
                SpriteFx.Pool.Spawn(basicAttackFx[1], (Vector3)(pos + UnityEngine.Random.insideUnitCircle * 0.125f)).SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(attackDirection)));
            }
        }
        else
        {
            if (basicAttackFx.Length > 0)
            {
                SpriteFx.Pool.Spawn(basicAttackFx[currentBasicAttackFxIdx], (Vector3)pos).SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(attackDirection)));
                currentBasicAttackFxIdx++;
                if (currentBasicAttackFxIdx >= basicAttackFx.Length)
                {
                    currentBasicAttackFxIdx = 0;
                }
            }
        }
        if (Networkowner)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }
    /// <summary>
    /// Runs on the server when a basic projectile is created and uses up the compression: with 4
    /// stored rounds the projectile gains 4 times the ammoCompressionDamageBonus constant as extra
    /// damage percent.
    /// </summary>
    private void OnBasicAttackCreated(int idx, ProjectileBase projectile)
    {
        if (hasCompressedAmmo)
        {
            Networkowner.unitAvatar.DestroyEffectHUD("AmmoCompressed");
            hasCompressedAmmo = false;
            projectile.additionalDamagePercent += (compressedAmmoCount * KeywordDatabase.GetConstValue("ammoCompressionDamageBonus"));
            compressedAmmoCount = 0;
        }
    }
    [ClientRpc]
    void RpcReload(bool alreadyReloaded)
    {
        if (Networkowner)
        {
            if (Networkowner.unitAvatar && Networkowner.unitAvatar.TopdownActor && reloadFx)
            {
                SpriteFx.Pool.Spawn(reloadFx, Networkowner.unitAvatar.TopdownActor.Position_Center);
            }
            if (!alreadyReloaded && !reloadSound.IsNull)
            {
                RuntimeManager.PlayOneShot(reloadSound, Networkowner.transform.position);
            }
        }

    }
    [ClientRpc]
    void RpcReloadComplete()
    {
        if (!reloadCompleteSound.IsNull && Networkowner)
        {
            RuntimeManager.PlayOneShot(reloadCompleteSound, Networkowner.transform.position);
        }
    }
    [ClientRpc]
    void RpcFastReload()
    {
        if (!fastReloadSound.IsNull && Networkowner)
        {
            RuntimeManager.PlayOneShot(fastReloadSound, Networkowner.transform.position);
        }
        if (fastReloadFx)
        {
            SpriteFx.Pool.Spawn(fastReloadFx, Networkowner.transform.position);
        }
    }
    #endregion
    /// <summary>
    /// Fires the crossbow animator's attack trigger on the client, which the FSM criteria built in
    /// Start then consume.
    /// </summary>
    protected override void OnClientsideReceivedMessage(string message)
    {
        if (message == "CrossbowAttack")
        {
            attackAnimationTrigger.SetValue(true);
        }
        
    }

    #region ReloadBar
    /// <summary>
    /// SyncVar hooks forward each changed value to the reload bar on clients; they do nothing when
    /// there is no bar.
    /// </summary>
    void HookMagazineCapacity(int oldValue, int newValue)
    {
        if (reloadBar)
        {
            reloadBar.SetMagazineCapacity(newValue);
        }
    }
    void HookMagazineCount(int oldValue, int newValue)
    {
        if (reloadBar)
        {
            reloadBar.SetMagazineCount(newValue);
        }
    }
    void HookAmmoInCurrentMagazine(int oldValue, int newValue)
    {
        if (reloadBar)
        {
            reloadBar.SetAmmoInCurrentMagazine(newValue);
        }
    }
    /// <summary>
    /// Passes the current progress ratio along with the flag, so the bar can show progress that
    /// already exists.
    /// </summary>
    void HookReloading(bool oldValue, bool newValue)
    {
        if (reloadBar)
        {
            reloadBar.SetReloading(newValue, reloadTimer / reloadTime);

        }
    }
    #endregion
    protected override void OnCreateDashAttackServerside(int idx, Vector3 position, Vector3 aimedDelta)
    {
        base.OnCreateDashAttackServerside(idx, position, aimedDelta);
    }
}
