using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// A living unit on the network, the base of the player and of every monster and NPC. It holds HP
/// and MP, takes hits through ApplyDamage (invulnerability, evasion, critical, reduction, stagger,
/// death), belongs to a faction that decides whom it may hit, keeps named custom stats, buffs and
/// debuffs, the effect-HUD entries shown for it, money, a leader and followers, and a battle
/// counter. It moves through its TopdownRigidbody: Move gives a direction walked at
/// moveSpeed * moveSpeedMultiplier while it CanMove, Aim turns AimedPosition toward a point.
/// Subclasses add their animation transitions through SetAnimationTransition and stop their
/// actions in CancelCurrentAction / OnRpcCancelCurrentAction.
/// Every unit stands on a TopdownActor (its height), which the searches for targets read.
/// </summary>
[RequireComponent(typeof(TopdownActor))]
public class UnitAvatar : CombatBehaviour
{
    public enum EEmoji
    {
        Surprise,
        ComicSweat,
    }

    /// <summary>One effect-HUD entry of the unit: its kind, and the value, fill and flashes shown.</summary>
    public class EffectHUDState
    {
        public string hudID;
        public string value = "";
        public float fillAmount = 1f;
        public int flashCount;
    }

    private const float EmojiTime = 1.5f;
    private const float PerfectGuardTime = 0.15f;

    private static readonly List<UnitAvatar> allUnits = new List<UnitAvatar>();

    /// <summary>Every unit alive in the world (not yet destroyed).</summary>
    public static IReadOnlyList<UnitAvatar> AllUnits => allUnits;

    [Header("Unit")]
    public EMonsterType monsterType = EMonsterType.Normal;
    /// <summary>A mini-boss given the enhanced bonus (a harder kind of its attacks).</summary>
    public bool HasEnhancedMiniBossBonus;
    public string followerDamageId;
    public Sprite miniFaceChipSprite;
    public GameObject moveFxPrefab;
    public FMODUnity.StudioEventEmitter dieSoundEvent;
    public bool initializeTransitionOnStart = true;
    public bool hideCorpseAfterDead;
    public bool showHPBarWhenDamaged = true;
    public bool isForcedChaosDamage;
    public int RandomID;
    public ESpeechBubbleType speechBubbleType;
    /// <summary>The solid stencil sprite, whose colour the weapon's stencil takes.</summary>
    public SpriteRenderer stencilSolidColor;

    [Header("HP / MP")]
    [SyncVar(hook = nameof(HookHp))] public float hp;
    [SyncVar] public float maxHp = 100f;
    [SyncVar] public int mp;
    [SyncVar] public int maxMp;
    public int reservedMp;
    [SyncVar] public int attack = 10;
    [SyncVar] public int money;
    private float addedMaxHp;
    private float addedMaxHpPercent;
    private float mpRegenProgress;

    [Header("Combat")]
    [SyncVar] public string faction = "Monster";
    public EPersonality attackableTargetSelector = EPersonality.Rational;
    /// <summary>A counter: the unit can be targeted while it is above 0.</summary>
    [SyncVar] public sbyte canBeTarget = 1;
    [SyncVar] private bool isDead;
    /// <summary>Seconds of invulnerability after a revive.</summary>
    public float invincibleTime = 1f;
    public float additionalPerfectGuardTime;
    public int staggerResist;
    public EMonsterAttackPhase attackPhase;
    public bool hitStuck;
    public int currentHitStuckLevel;
    /// <summary>How many battles the unit is in (StartBattle / StopBattle).</summary>
    public int isInBattle;

    [Header("Movement")]
    public float moveSpeed = 5f;
    public float runSpeedMultiplier = 1.5f;
    [SyncVar] public float moveSpeedMultiplier = 1f;
    /// <summary>A second multiplier of the walking speed, for what the unit's own actions change (a weapon's slow while firing).</summary>
    [SyncVar] public float localMoveSpeedMultiplier = 1f;
    /// <summary>A counter: movement by input is blocked while it is above 0.</summary>
    [SyncVar] public sbyte blockMoveByInput;
    public bool CanMove = true;
    /// <summary>A counter: the unit may run while it is above 0.</summary>
    [SyncVar] public sbyte CanRun = 1;
    public NestedBoolean CanDash = NestedBoolean.True;
    public bool IsCreateDashFxEnabled = true;
    /// <summary>A charm's move and run (dash) effects in place of the unit's own; null: its own.</summary>
    public GameObject CustomMoveFxPrefab { get; private set; }
    public GameObject[] CustomRunFxPrefabs { get; private set; }
    /// <summary>Whether this side moves the transform (the server).</summary>
    public bool transformAuthority = true;
    /// <summary>With useSteeringAim, the share of the way to the aimed point turned each Aim.</summary>
    public float steeringSpeed = 1f;
    public bool useSteeringAim = true;
    public bool lookAtAimedDir = true;

    [Header("Leader")]
    [SyncVar] public UnitAvatar Leader;
    public readonly List<UnitAvatar> followers = new List<UnitAvatar>();

    public Action<DamageInstance> OnDie;
    public Action OnRevive;
    public Action<DamageInstance> OnDamagedServerside;
    public Action<DamageInstance> OnCalculateDamage;
    public Action<DamageInstance> OnEvade;
    /// <summary>Raised when the guard blocks a hit: (hit, whether it was a perfect guard).</summary>
    public Action<DamageInstance, bool> OnGuardSucceeded;
    /// <summary>Raised when a perfect guard blocks a hit.</summary>
    public Action<DamageInstance> OnParry;
    public Action<float> OnHpChangedServerside;
    public Action<int> OnMpUsedServerside;
    /// <summary>Raised on the attacker before a hit on target is worked out.</summary>
    public Action<UnitAvatar, DamageInstance> OnAttackUnitBeforeOperation;
    /// <summary>Raised on a leader before its follower's hit: (follower, target, hit).</summary>
    public Action<UnitAvatar, UnitAvatar, DamageInstance> OnAttackUnitBeforeOperation_AsLeader;
    /// <summary>Raised on the attacker after its hit landed: (victim, hit).</summary>
    public Action<UnitAvatar, DamageInstance> OnAttackUnit;
    /// <summary>Raised on a leader after its follower's hit landed: (victim, follower, hit).</summary>
    public Action<UnitAvatar, UnitAvatar, DamageInstance> OnAttackUnitAsLeader;
    public Action<UnitAvatar, DamageInstance> OnKillUnit;
    public Action<CharacterBuff> OnAddedBuff;
    public Action<CharacterBuff> OnRemovedBuff;
    /// <summary>Raised on the attacker when its debuff lands: (debuff, its ID).</summary>
    public Action<CharacterDebuff, string> OnAddedDebuffOnTarget;
    public Action<UnitAvatar> OnFollowerAddedServerside;
    public Action<UnitAvatar> OnFollowerRemovedServerside;
    public Action<string> OnTradeBeginServerside;
    public Action<Vector3, bool> OnSetPositionServerside;
    public Action<Vector3, bool> OnSetPositionClientside;
    public Action OnEndSpawnerBattle;
    /// <summary>Raised when the unit dashes: (direction, whether the dash spent a charge).</summary>
    public Action<Vector2, bool> OnDashServerside;

    private readonly Dictionary<string, int> customStats = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private readonly List<CharacterBuff> buffs = new List<CharacterBuff>();
    private readonly List<StatusInstance> orphanedStatuses = new List<StatusInstance>();
    private readonly Dictionary<string, float> shields = new Dictionary<string, float>();
    private readonly Dictionary<string, EffectHUDState> effectHUDs = new Dictionary<string, EffectHUDState>();
    private readonly HashSet<EDodgeInvincibleType> dodgeInvincibles = new HashSet<EDodgeInvincibleType>();
    private float emojiTimeLeft;
    private bool isGuarding;
    private bool perfectGuardEnabled;
    private float guardAngle;
    private float guardStartTime;
    private int invulnerableCount;
    private bool lifeInvincible;
    private float reviveInvulnerableTime;
    private float superArmor;
    private float hitStuckTime;
    private Vector2 moveInput;
    private Vector3 runningVelocity;
    private Vector3 attackDashVelocity;
    private float attackDashTime;
    private float attackDashElapsed;
    private Vector3 attackMoveVelocity;

    public TopdownRigidbody TopdownRigidbody { get; private set; }
    public TopdownActor TopdownActor { get; private set; }
    public DashModule CurrentDashModule { get; private set; }
    /// <summary>The unit's item grid, a GridInventory beside it (null for a unit without one).</summary>
    public GridInventory Inventory => GetComponent<GridInventory>();

    #region Weaver output
    public float Networkhp
    {
        get => hp;
        set
        {
            float old = hp;
            hp = value;
            if (old != value)
            {
                HookHp(old, value);
            }
        }
    }

    public float NetworkmaxHp { get => maxHp; set => maxHp = value; }
    public int Networkattack { get => attack; set => attack = value; }
    public string Networkfaction { get => faction; set => faction = value; }
    public sbyte NetworkcanBeTarget { get => canBeTarget; set => canBeTarget = value; }
    public float NetworkmoveSpeedMultiplier { get => moveSpeedMultiplier; set => moveSpeedMultiplier = value; }
    public float NetworklocalMoveSpeedMultiplier { get => localMoveSpeedMultiplier; set => localMoveSpeedMultiplier = value; }
    public sbyte NetworkblockMoveByInput { get => blockMoveByInput; set => blockMoveByInput = value; }
    public UnitAvatar NetworkLeader { get => Leader; set => Leader = value; }
    public sbyte NetworkCanRun { get => CanRun; set => CanRun = value; }
    #endregion

    #region Properties
    public bool HasFlameGround() => GetFlameGround();
    public UnitElemental_FlameGround GetFlameGround() => GetComponent<UnitElemental_FlameGround>();
    public UnitElemental_FlameGround NetworkflameGround => GetFlameGround();
    public virtual string Name => GetComponents<UnitAI_NewBasic>().FirstOrDefault(ai => ai.socialName.key != "") is UnitAI_NewBasic ai ? ai.socialName.ToString() : name;
    public virtual Sprite MiniFaceChipSprite => miniFaceChipSprite;
    public bool IsDead => isDead;
    public float MaxHp => (maxHp + addedMaxHp) * (100f + addedMaxHpPercent) / 100f;
    public float HpRatio => MaxHp > 0f ? hp / MaxHp : 0f;
    public int MP => mp;
    public int MaxMp => maxMp;
    public int Money => money;
    public bool IsInBattle => isInBattle > 0;
    public bool IsInvulnerable => invulnerableCount > 0 || dodgeInvincibles.Count > 0 || reviveInvulnerableTime > 0f;
    public UnitAvatar[] Followers => followers.ToArray();
    public int FollowersCount => followers.Count;
    public IEnumerable<CharacterDebuff> Debuffs => buffs.OfType<CharacterDebuff>();
    public IReadOnlyDictionary<string, EffectHUDState> EffectHUDs => effectHUDs;
    /// <summary>The emoji shown over the unit, null when none.</summary>
    public EEmoji? CurrentEmoji { get; private set; }
    public Vector2 AimedPosition { get; set; }
    public Vector3 PrevVelocity { get; private set; }
    public virtual Vector2 CurrentLookingPosition => AimedPosition;
    /// <summary>The direction the unit is asked to walk in.</summary>
    public virtual Vector2 Input => IsDead ? Vector2.zero : moveInput;
    public virtual bool IsInputReceived => !IsDead && moveInput != Vector2.zero && moveSpeedMultiplier > 0f;
    public virtual bool IsInputReceivedWithoutMoveSpeedMultiplier => !IsDead && moveInput != Vector2.zero;
    public virtual bool IsAvailableMoveByInput => IsInputReceived && CanMove && blockMoveByInput <= 0;
    public virtual bool IsRunning => false;
    #endregion

    #region Life cycle
    protected virtual void Awake()
    {
        TopdownRigidbody = GetComponent<TopdownRigidbody>();
        TopdownActor = GetComponent<TopdownActor>();
        CurrentDashModule = GetComponent<DashModule>();
        hp = MaxHp;
        mp = maxMp;
        AimedPosition = transform.position;
        allUnits.Add(this);
    }

    protected virtual void Start()
    {
        if (initializeTransitionOnStart && TopdownActor && TopdownActor.animator)
        {
            TopdownActor.animator.SetTransition(SetAnimationTransition());
        }
    }

    protected virtual void Update()
    {
        float deltaTime = Time.deltaTime;
        if (reviveInvulnerableTime > 0f)
        {
            reviveInvulnerableTime -= deltaTime;
        }

        if (CurrentEmoji.HasValue && (emojiTimeLeft -= deltaTime) <= 0f)
        {
            CurrentEmoji = null;
        }

        if (hitStuck && (hitStuckTime -= deltaTime) <= 0f)
        {
            hitStuck = false;
            currentHitStuckLevel = 0;
            OnStopHitFeedback();
        }

        // MPRegen is the MP regained each second (the regen charms raise it).
        if (isServer && !IsDead && mp < maxMp && (mpRegenProgress += GetCustomStat(ECustomStat.MPRegen) * deltaTime) >= 1f)
        {
            HealMp((int)mpRegenProgress);
            mpRegenProgress -= (int)mpRegenProgress;
        }

        if (!transformAuthority || !TopdownRigidbody)
        {
            return;
        }

        Vector3 velocity = Vector3.zero;
        if (attackDashTime > 0f)
        {
            attackDashElapsed += deltaTime;
            float left = Mathf.Clamp01(1f - attackDashElapsed / attackDashTime);
            velocity = attackDashVelocity * left;
            if (left <= 0f)
            {
                ResetAttackDash();
            }
        }
        else if (attackMoveVelocity != Vector3.zero)
        {
            velocity = attackMoveVelocity;
        }
        else if (!IsDead && !hitStuck && IsAvailableMoveByInput)
        {
            velocity = MoveUpdate(PrevVelocity);
        }

        if (velocity != Vector3.zero)
        {
            TopdownRigidbody.RequestMove(velocity * deltaTime);
            if (Mathf.Abs(velocity.x) > 0.01f && !lookAtAimedDir)
            {
                TopdownRigidbody.Direction = Mathf.Sign(velocity.x);
            }
        }
        if (lookAtAimedDir && Mathf.Abs(CurrentLookingPosition.x - transform.position.x) > 0.01f)
        {
            TopdownRigidbody.Direction = Mathf.Sign(CurrentLookingPosition.x - transform.position.x);
        }
        PrevVelocity = velocity;
    }

    protected virtual void OnDestroy()
    {
        allUnits.Remove(this);
        if (Leader)
        {
            SetLeader(null);
        }
        foreach (UnitAvatar follower in followers.ToArray())
        {
            if (follower)
            {
                follower.SetLeader(null);
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {
    }

    /// <summary>
    /// The unit's animation transitions: hit reaction (HITFEEDBACK, AIRBORNE, FALL) and death
    /// (DEADAIRBORNE, DEADFALL). Subclasses add their moves and attacks to this list.
    /// </summary>
    public virtual List<FSMTransitionMetadata> SetAnimationTransition()
    {
        bool grounded() => !TopdownRigidbody || TopdownRigidbody.IsGrounded;
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
        foreach (string state in new[] { "IDLE", "MOVE", "HITFEEDBACK", "AIRBORNE", "FALL" })
        {
            list.Add(new FSMTransitionMetadata(state, "DEADAIRBORNE", new FSMTransitionCriteria(() => IsDead)));
        }
        list.Add(new FSMTransitionMetadata("DEADAIRBORNE", "DEADFALL", new FSMTransitionCriteria(() => grounded())));
        list.Add(new FSMTransitionMetadata("DEADFALL", "DEADAIRBORNE", new FSMTransitionCriteria(() => !grounded())));
        list.Add(new FSMTransitionMetadata("DEADFALL", "IDLE", new FSMTransitionCriteria(() => !IsDead)));
        list.Add(new FSMTransitionMetadata("IDLE", "HITFEEDBACK", new FSMTransitionCriteria(() => hitStuck)));
        list.Add(new FSMTransitionMetadata("MOVE", "HITFEEDBACK", new FSMTransitionCriteria(() => hitStuck)));
        list.Add(new FSMTransitionMetadata("HITFEEDBACK", "AIRBORNE", new FSMTransitionCriteria(() => !grounded())));
        list.Add(new FSMTransitionMetadata("AIRBORNE", "FALL", new FSMTransitionCriteria(() => grounded())));
        list.Add(new FSMTransitionMetadata("FALL", "IDLE", new FSMTransitionCriteria(() => !hitStuck)));
        list.Add(new FSMTransitionMetadata("HITFEEDBACK", "IDLE", new FSMTransitionCriteria(() => !hitStuck)));
        return list;
    }

    /// <summary>Stops what the unit is doing (server), then on every client, with its stuck modules.</summary>
    public virtual void CancelCurrentAction()
    {
        Stop();
        ResetAttackDash();
        ResetAttackMove();
        RpcCancelCurrentAction();
    }

    [ClientRpc]
    private void RpcCancelCurrentAction()
    {
        foreach (IAvatarStuckModule module in GetComponents<IAvatarStuckModule>())
        {
            module.CancelAction();
        }
        OnRpcCancelCurrentAction();
    }

    protected virtual void OnRpcCancelCurrentAction()
    {
        attackPhase = EMonsterAttackPhase.None;
    }

    public virtual void OnStartHitFeedback(int hitLevel)
    {
    }

    public virtual void OnStopHitFeedback()
    {
    }

    public virtual void RequestCustomSpriteAnimation(string request)
    {
    }

    /// <summary>
    /// Fades a follower's body by the effect option of its owner (0: a party member's,
    /// PartyMemberFX; 1: the local player's, MyFX): levels 1, 2 and 3 give alpha 0.5, 0.15 and 0.
    /// </summary>
    public virtual void UpdateFollowerTransparency(int ownerIndex)
    {
        int level = ownerIndex == 0 ? OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1)
            : ownerIndex == 1 ? OptionsBinding.Instance.Options.GetInt("MyFX", 0) : 0;
        float alpha = level == 1 ? 0.5f : level == 2 ? 0.15f : level == 3 ? 0f : 1f;
        if (TopdownActor && TopdownActor.animator)
        {
            TopdownActor.animator.SetColor(new Color(1f, 1f, 1f, alpha));
        }
    }
    #endregion

    #region HP and MP
    private void HookHp(float oldValue, float newValue)
    {
        if (isServer)
        {
            OnHpChangedServerside?.Invoke(newValue);
        }
    }

    /// <summary>Sets HP, kept within 0..MaxHp.</summary>
    public void SetHp(float value)
    {
        Networkhp = Mathf.Clamp(value, 0f, MaxHp);
    }

    public void Heal(float amount, bool showFx = true)
    {
        if (!IsDead && amount > 0f)
        {
            SetHp(hp + amount);
        }
    }

    public void HealPercent(float percent, bool showFx = true)
    {
        Heal(MaxHp * percent / 100f, showFx);
    }

    /// <summary>Raises max HP by value; with keepRatio HP keeps its share of it, else HP keeps its value.</summary>
    public void AddMaxHp(float value, bool keepRatio = true)
    {
        ChangeMaxHp(() => addedMaxHp += value, keepRatio);
    }

    public void AddMaxHpPercent(float percent, bool keepRatio = true)
    {
        ChangeMaxHp(() => addedMaxHpPercent += percent, keepRatio);
    }

    private void ChangeMaxHp(Action change, bool keepRatio)
    {
        float ratio = HpRatio;
        change();
        if (!IsDead)
        {
            SetHp(keepRatio ? MaxHp * ratio : hp);
        }
    }

    public void AddMaxMp(int value)
    {
        maxMp += value;
        mp = Mathf.Clamp(mp + Mathf.Max(0, value), 0, maxMp);
    }

    public void UseMp(int cost)
    {
        mp = Mathf.Max(0, mp - cost);
        OnMpUsedServerside?.Invoke(cost);
    }

    public void HealMp(int amount)
    {
        mp = Mathf.Min(maxMp, mp + amount);
    }

    public void HealMpPercent(float percent)
    {
        mp = Mathf.Min(maxMp, mp + Mathf.RoundToInt(maxMp * percent / 100f));
    }
    #endregion

    #region Damage and death
    /// <summary>
    /// Takes a hit on the server. It fails on a dead, untargetable or invulnerable unit, on one
    /// whose faction the hit does not target, when evaded or guarded (a fall is not); otherwise the attacker's
    /// and this unit's events may change it (it fails where the attacker's before-operation events mark it failed), a critical roll multiplies it, DamageReduction
    /// lowers it, and the rounded result (at least 1) comes off the shields, then HP. A stagger
    /// above staggerResist, with no super armor left, stuns the unit; HP at 0 kills it.
    /// </summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        if (IsDead || canBeTarget <= 0 || (instance.targetFactionLayers & RuntimeFactionManager.Instance.FindFactionLayer(faction)) == 0)
        {
            instance.failed = EDamageFailType.Deny;
            return EApplyDamageResult.Fail;
        }

        UnitAvatar attacker = instance.origin as UnitAvatar;
        UnitAvatar leader = attacker ? attacker.Leader : null;
        if (IsInvulnerable || UnityEngine.Random.Range(0f, 100f) < instance.absoluteEvasionPercent + GetCustomStatUnsafe("ABSOLUTEEVASION"))
        {
            instance.failed = EDamageFailType.Deny;
            OnEvade?.Invoke(instance);
            if (dodgeInvincibles.Contains(EDodgeInvincibleType.Parry))
            {
                // A hit that lands in a weapon's parry window is parried.
                OnParry?.Invoke(instance);
            }
            return EApplyDamageResult.Fail;
        }

        if (instance.damageType != EDamageType.Fall && (TryGuard(instance) || TryBlockBySubShields(instance)))
        {
            return EApplyDamageResult.Fail;
        }

        if (attacker)
        {
            attacker.OnAttackUnitBeforeOperation?.Invoke(this, instance);
        }
        if (leader)
        {
            leader.OnAttackUnitBeforeOperation_AsLeader?.Invoke(attacker, this, instance);
        }
        if (instance.failed != EDamageFailType.None)
        {
            return EApplyDamageResult.Fail;
        }
        OnCalculateDamage?.Invoke(instance);

        if (!instance.isCriticalAttack && UnityEngine.Random.Range(0f, 100f) < instance.criticalChancePercent)
        {
            instance.isCriticalAttack = true;
        }
        float damage = instance.damage;
        if (instance.isCriticalAttack)
        {
            damage *= 1.5f + instance.criticalDamageRate / 100f;
        }
        damage *= Mathf.Max(0f, 1f - GetCustomStat(ECustomStat.DamageReduction) / 100f);
        int result = Mathf.Max(1, Mathf.RoundToInt(damage));
        instance.damageResult = result;

        result -= AbsorbByShields(result);
        SetHp(lifeInvincible ? Mathf.Max(1f, hp - result) : hp - result);
        AddReceivedDamage(result);
        if (superArmor > 0f)
        {
            superArmor -= result;
        }
        else if (instance.staggerLevel > staggerResist && hp > 0f)
        {
            CancelCurrentAction();
            hitStuck = true;
            currentHitStuckLevel = instance.staggerLevel;
            // The hit feedback tells only a light hit (level 1) from a heavy one (above 1); higher
            // levels beat more stagger resistance (up to 100), they do not hold the unit longer.
            hitStuckTime = 0.2f + 0.1f * Mathf.Min(instance.staggerLevel, 2);
            OnStartHitFeedback(instance.staggerLevel);
        }
        if (instance.externalForcePower > 0f && TopdownRigidbody)
        {
            TopdownRigidbody.SetExternalForce(instance.direction.normalized * instance.externalForcePower);
        }

        OnDamagedServerside?.Invoke(instance);
        RpcShowDamage(instance.damageResult, instance.isCriticalAttack, instance.useCustomColor, instance.color);
        if (attacker)
        {
            attacker.OnAttackUnit?.Invoke(this, instance);
        }
        if (leader)
        {
            leader.OnAttackUnitAsLeader?.Invoke(this, attacker, instance);
        }

        if (hp <= 0f)
        {
            Die(instance.staggerLevel, instance);
            if (attacker)
            {
                attacker.OnKillUnit?.Invoke(this, instance);
            }
        }
        return EApplyDamageResult.Success;
    }

    /// <summary>
    /// Guards toward the aim: hits coming from within angle (widened by GuardAngleBonus percent)
    /// are blocked. With enablePerfectGuard, a block in the first moments (plus
    /// additionalPerfectGuardTime and the client's latency) is a perfect guard, a parry.
    /// </summary>
    public void ActivateGuard(float angle, bool enablePerfectGuard, float latency = 0f)
    {
        isGuarding = true;
        guardAngle = angle;
        perfectGuardEnabled = enablePerfectGuard;
        guardStartTime = Time.time - latency;
    }

    public void InactivateGuard()
    {
        isGuarding = false;
    }

    /// <summary>
    /// Drops a guard's own aim, after which a guard faces the unit's aim again. A guard here always
    /// faces the unit's aim, so there is nothing to drop.
    /// </summary>
    public void InactivateGuardCustomAim()
    {
    }

    public Sprite GuardAngleUICustomSprite { get; private set; }

    public void SetGuardAngleUICustomSprite(Sprite sprite)
    {
        GuardAngleUICustomSprite = sprite;
    }

    private bool TryGuard(DamageInstance instance)
    {
        if (!isGuarding)
        {
            return false;
        }

        Vector2 position = transform.position;
        Vector2 toAttacker = instance.direction != Vector2.zero ? -instance.direction : instance.damagePoint - position;
        float halfAngle = guardAngle * (100f + GetCustomStat(ECustomStat.GuardAngleBonus)) / 200f;
        Vector2 aim = CurrentLookingPosition - position;
        float angle = Mathf.Abs(Mathf.DeltaAngle(MathF.Atan2(toAttacker.y, toAttacker.x) * Mathf.Rad2Deg, MathF.Atan2(aim.y, aim.x) * Mathf.Rad2Deg));
        if (angle > halfAngle)
        {
            return false;
        }

        bool perfectGuard = perfectGuardEnabled && Time.time - guardStartTime <= PerfectGuardTime + additionalPerfectGuardTime;
        instance.failed = EDamageFailType.Block;
        OnGuardSucceeded?.Invoke(instance, perfectGuard);
        if (perfectGuard)
        {
            OnParry?.Invoke(instance);
        }
        return true;
    }

    /// <summary>
    /// Shows the damage a hit did over the unit on every client: yellow when critical, else white,
    /// unless the hit has a colour of its own.
    /// </summary>
    [ClientRpc]
    private void RpcShowDamage(int damage, bool isCritical, bool useCustomColor, Color color)
    {
        if (UIManager.Instance && !UIManager.Instance.IsHidden && UIManager.Pool != null)
        {
            UI_DamageParticle particle = UIManager.Pool.Spawn<UI_DamageParticle>(transform.position);
            particle?.SetDamage(damage.ToString(), useCustomColor ? color : isCritical ? Color.yellow : Color.white);
        }
    }

    #region Sub shields
    public readonly List<UnitSubShield> subShieldList = new List<UnitSubShield>();
    public Action<UnitSubShield> OnAddSubShield;
    public Action<UnitSubShield> OnRemoveSubShield;

    /// <summary>The unit carries shield from now on, with its guard power whole.</summary>
    public void AddSubShield(UnitSubShield shield)
    {
        if (!subShieldList.Contains(shield))
        {
            shield.ResetGuardPower();
            subShieldList.Add(shield);
            OnAddSubShield?.Invoke(shield);
        }
    }

    public void RemoveSubShield(UnitSubShield shield)
    {
        if (subShieldList.Remove(shield))
        {
            OnRemoveSubShield?.Invoke(shield);
        }
    }

    /// <summary>The first of the unit's sub shields that the hit comes at blocks it.</summary>
    private bool TryBlockBySubShields(DamageInstance instance)
    {
        Vector2 toAttacker = instance.direction != Vector2.zero ? -instance.direction : instance.damagePoint - (Vector2)transform.position;
        foreach (UnitSubShield shield in subShieldList.ToArray())
        {
            if (shield && shield.TryBlock(instance, toAttacker))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>Adds a shield under id (replacing one of the same id) that takes hits before HP.</summary>
    public void AddShield(float amount, string id)
    {
        shields[id] = amount;
    }

    public void RemoveShield(string id)
    {
        shields.Remove(id);
    }

    /// <summary>Takes damage off the shields, oldest first, dropping the broken ones; returns what they took.</summary>
    private int AbsorbByShields(int damage)
    {
        int absorbed = 0;
        foreach (string id in shields.Keys.ToArray())
        {
            int taken = Mathf.Min(damage - absorbed, Mathf.CeilToInt(shields[id]));
            absorbed += taken;
            shields[id] -= taken;
            if (shields[id] <= 0f)
            {
                shields.Remove(id);
            }
        }
        if (absorbed > 0)
        {
            AddReceivedShieldDamage(absorbed);
        }
        return absorbed;
    }

    public virtual void AddReceivedDamage(float damage)
    {
    }

    public virtual void AddReceivedShieldDamage(float damage)
    {
    }

    /// <summary>The damage of the unit's standard attack: attack raised by AllDamageBonus.</summary>
    public float RequestStandardDamage()
    {
        return attack * (100f + GetCustomStat(ECustomStat.AllDamageBonus)) / 100f;
    }

    /// <summary>The damage of a weapon's own hit: the standard damage raised by WeaponDamageBonus.</summary>
    public float RequestWeaponDamage()
    {
        return RequestStandardDamage() * (100f + GetCustomStat(ECustomStat.WeaponDamageBonus)) / 100f;
    }

    public float GetBonusAttackSpeed()
    {
        return GetCustomStat(ECustomStat.AttackSpeed);
    }

    public virtual void Die(int hitLevel, DamageInstance diedFrom = null)
    {
        if (isDead)
        {
            return;
        }

        isDead = true;
        Networkhp = 0f;
        hitStuck = false;
        CancelCurrentAction();
        OnDie?.Invoke(diedFrom);
        RpcDie();
    }

    [ClientRpc]
    private void RpcDie()
    {
        DieClientside();
    }

    protected virtual void DieClientside()
    {
    }

    /// <summary>Takes the item in the safe's cell (x, y) into this unit's inventory, if it has room for it.</summary>
    [Command]
    public void CmdAcquireItemFromSafe(Safe safe, sbyte x, sbyte y)
    {
        NewItemOwnInstance item = safe.Inventory.FindItem(x, y);
        ItemAdditionCheckResult result = item == null ? ItemAdditionCheckResult.ItemNotFound : Inventory.CanAddItem(item.Entity, item.Quantity);
        if (result != ItemAdditionCheckResult.Success && result != ItemAdditionCheckResult.Success_Stack)
        {
            return;
        }
        using (new GridInventory.Permission(safe.Inventory))
        {
            safe.Inventory.ForceRemoveItem(x, y);
        }
        Inventory.AddItem(new ItemMetadata(item.InstanceID, item.EntityID, item.Quantity));
    }

    /// <summary>Takes every item of the safe that fits into this unit's inventory.</summary>
    [Command]
    public void CmdAcquireAllItemFromSafe(Safe safe)
    {
        foreach (ItemPosition pos in safe.Inventory.inventoryMatrix.Keys.ToList())
        {
            CmdAcquireItemFromSafe(safe, pos.x, pos.y);
        }
    }

    /// <summary>Kills the unit whatever protects it.</summary>
    public void ForceDie()
    {
        Die(0, null);
    }

    /// <summary>Brings a dead unit back with the given HP (at least 1), briefly invulnerable.</summary>
    public void Revive(float reviveHp)
    {
        if (!isDead)
        {
            return;
        }

        isDead = false;
        SetHp(Mathf.Max(1f, reviveHp));
        StartReviveInvulnerable();
        OnRevive?.Invoke();
    }

    public void StartInvulnerable()
    {
        invulnerableCount++;
    }

    public void StopInvulnerable()
    {
        invulnerableCount = Mathf.Max(0, invulnerableCount - 1);
    }

    public void StartDodgeInvincible(EDodgeInvincibleType type)
    {
        dodgeInvincibles.Add(type);
    }

    public void StopDodgeInvincible(EDodgeInvincibleType type)
    {
        dodgeInvincibles.Remove(type);
    }

    public void StartReviveInvulnerable()
    {
        reviveInvulnerableTime = invincibleTime;
    }

    /// <summary>Until StopLifeInvincible, hits can't take the unit below 1 HP.</summary>
    public void StartLifeInvincible()
    {
        lifeInvincible = true;
    }

    public void StopLifeInvincible()
    {
        lifeInvincible = false;
    }

    /// <summary>Hits take no stagger until they have done amount damage.</summary>
    public void TurnOnSuperArmor(float amount)
    {
        superArmor = amount;
    }

    public void AddStaggerResist(int value)
    {
        staggerResist += value;
    }

    public void RemoveStaggerResist(int value)
    {
        staggerResist -= value;
    }
    #endregion

    #region Factions
    public void ChangeFaction(string newFaction)
    {
        Networkfaction = newFaction;
    }

    public void ChangeAttackableTargetSelector(EPersonality selector)
    {
        attackableTargetSelector = selector;
    }

    /// <summary>The layers of the factions this unit's hits may land on.</summary>
    public long GetHostileFactionLayers(EDamageFromType fromType = EDamageFromType.DirectAttack)
    {
        return CalculateHostileFactionLayers(faction, fromType);
    }

    /// <summary>
    /// Every faction the given one treats as hostile (with this unit's personality); a hit on
    /// itself also takes in its own faction.
    /// </summary>
    public virtual long CalculateHostileFactionLayers(string faction, EDamageFromType fromType)
    {
        RuntimeFactionManager manager = RuntimeFactionManager.Instance;
        long layers = fromType == EDamageFromType.Self ? manager.FindFactionLayer(faction) : 0;
        foreach (string other in manager.Factions)
        {
            if (manager.GetRelationBehaviour(faction, other, attackableTargetSelector) == ERelationBehaviour.Hostile)
            {
                layers |= manager.FindFactionLayer(other);
            }
        }
        return layers;
    }
    #endregion

    #region Custom stats
    public int GetCustomStat(ECustomStat stat)
    {
        return GetCustomStatUnsafe(StatKeyword(stat));
    }

    public void AddCustomStat(ECustomStat stat, int value)
    {
        AddCustomStatUnsafe(StatKeyword(stat), value);
    }

    public void AddCustomStat(string keyword, int value)
    {
        AddCustomStatUnsafe(keyword, value);
    }

    /// <summary>The stat under a keyword (in any case), 0 if it was never added.</summary>
    public int GetCustomStatUnsafe(string keyword)
    {
        return customStats.TryGetValue(keyword, out int value) ? value : 0;
    }

    public void AddCustomStatUnsafe(string keyword, int value)
    {
        customStats[keyword] = GetCustomStatUnsafe(keyword) + value;
    }

    private static string StatKeyword(ECustomStat stat)
    {
        return stat.ToString();
    }
    #endregion

    #region Buffs and statuses
    /// <summary>
    /// Puts a buff made from prefab on the unit (server), or stacks the one of the same ID it
    /// already has. A dead unit takes none unless ignoreValidation.
    /// </summary>
    public T ApplyBuff<T>(T prefab, float amplified = 1f, UnitAvatar caster = null, bool ignoreValidation = false, bool ignoreSafeMode = false) where T : CharacterBuff
    {
        if (!prefab || (IsDead && !ignoreValidation))
        {
            return null;
        }

        if (GetBuffInstanceByPrefab(prefab) is T existing)
        {
            existing.AddStack(caster);
            return existing;
        }

        T buff = Instantiate(prefab);
        buffs.Add(buff);
        buff.onDestroy += RemoveBuff;
        buff.Initialize(caster, this, amplified);
        OnAddedBuff?.Invoke(buff);
        return buff;
    }

    /// <summary>Puts a debuff on the unit for attacker, who is told it landed.</summary>
    public CharacterDebuff ApplyDebuff(CharacterDebuff prefab, UnitAvatar attacker)
    {
        CharacterDebuff debuff = ApplyBuff(prefab, 1f, attacker);
        if (debuff)
        {
            debuff.NetworkAttacker = attacker;
            if (attacker)
            {
                attacker.OnAddedDebuffOnTarget?.Invoke(debuff, debuff.ID);
            }
        }
        return debuff;
    }

    public CharacterBuff GetBuffInstanceByPrefab(CharacterBuff prefab)
    {
        return buffs.Find(b => b && !b.IsEndBuff && b.ID == prefab.ID);
    }

    /// <summary>Ends every running buff with the ID at its next update.</summary>
    public void ForcedEndBuff(string buffID)
    {
        foreach (CharacterBuff buff in buffs.ToArray())
        {
            if (buff && !buff.IsEndBuff && buff.ID == buffID)
            {
                buff.RequestEnd();
            }
        }
    }

    /// <summary>Applies a status that belongs to no item or buff; the unit keeps it for good.</summary>
    public void AddOrphanedStatusInstance(StatusInstance status)
    {
        status.SetTarget(this);
        status.ApplyStatus(true);
        orphanedStatuses.Add(status);
    }

    /// <summary>The same for "ID" or "ID/value" (the status's own value when none is given).</summary>
    [Command]
    public void CmdAddOrphanedStatusInstance(string status)
    {
        string[] parts = status.Split('/');
        StatusEntity entity = Resources.Load<StatusEntity>("Status/" + parts[0]);
        if (entity)
        {
            AddOrphanedStatusInstance(new StatusInstance(entity, parts.Length > 1 ? int.Parse(parts[1]) : entity.value));
        }
    }

    /// <summary>Sets a variable of the run's dungeon environment (DungeonManager) on the server.</summary>
    [Command]
    public void CmdSetDungeonEnvironment(string id, int value)
    {
        DungeonManager.Instance.dungeonEnvironment[id] = value;
    }

    private void RemoveBuff(CharacterBuff buff)
    {
        if (buffs.Remove(buff))
        {
            OnRemovedBuff?.Invoke(buff);
        }
    }
    #endregion

    #region Effect HUD and emoji
    public void CreateEffectHUD(string hudID, string id)
    {
        effectHUDs[id] = new EffectHUDState { hudID = hudID };
    }

    public void SetEffectHUDValue(string id, string value)
    {
        if (effectHUDs.TryGetValue(id, out EffectHUDState state))
        {
            state.value = value;
        }
    }

    public void SetEffectHUDFillAmount(string id, float fillAmount)
    {
        if (effectHUDs.TryGetValue(id, out EffectHUDState state))
        {
            state.fillAmount = Mathf.Clamp01(fillAmount);
        }
    }

    public void SetEffectHUDFlash(string id)
    {
        if (effectHUDs.TryGetValue(id, out EffectHUDState state))
        {
            state.flashCount++;
        }
    }

    public void DestroyEffectHUD(string id)
    {
        effectHUDs.Remove(id);
    }

    /// <summary>Shows an emoji over the unit on every client for a moment.</summary>
    [ClientRpc]
    public void CreateEmoji(EEmoji emoji)
    {
        CurrentEmoji = emoji;
        emojiTimeLeft = EmojiTime;
    }

    /// <summary>Floats text over position in a colour (an orb's "+1" slot); level is its size (0: plain).</summary>
    public void ShowDamageParticle(Vector3 position, string text, Color color, int level)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(position).SetDamage(text, color);
    }

    /// <summary>Writes a line of this unit's doings to the game log.</summary>
    public void WriteLog(string text, Color color)
    {
        GameLogWriter.Instance.WriteLog(text, color);
    }
    #endregion

    /// <summary>The items a mystic pot can give this unit at a rarity: the charms of it that may be rewards.</summary>
    public ItemEntity[] GetMysticPotItems(EItemRarity rarity)
    {
        return ItemDatabase.GetAllItemID().Select(ItemDatabase.FindItemById)
            .Where(item => item.type == EItemType.Charm && item.rarity == rarity && !item.cannotBeReward).ToArray();
    }

    public void SetCustomMoveFx(GameObject prefab)
    {
        CustomMoveFxPrefab = prefab;
    }

    public void SetCustomRunFx(GameObject[] prefabs)
    {
        CustomRunFxPrefabs = prefabs;
    }

    #region Money, leader, battle
    /// <summary>
    /// Shows a message from the server on the owner's screen: "KEY/argument", the text of KEY with
    /// its {0} filled by the argument.
    /// </summary>
    [TargetRpc]
    public void TargetSendCustomMessage(NetworkConnection connection, string message)
    {
        string[] parts = message.Split('/');
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(string.Format(Loc._(parts[0]), parts.Length > 1 ? parts[1] : ""));
    }

    public void AddMoney(int amount)
    {
        money += amount;
    }

    public void SubMoney(int amount)
    {
        money = Mathf.Max(0, money - amount);
    }

    /// <summary>Follows newLeader (none with null); isRecoverHealth heals the unit fully.</summary>
    public void SetLeader(UnitAvatar newLeader, bool isRecoverHealth = false)
    {
        if (Leader && Leader.followers.Remove(this))
        {
            Leader.OnFollowerRemovedServerside?.Invoke(this);
        }

        NetworkLeader = newLeader;
        if (newLeader)
        {
            newLeader.followers.Add(this);
            newLeader.OnFollowerAddedServerside?.Invoke(this);
        }

        if (isRecoverHealth)
        {
            HealPercent(100f);
        }
    }

    public void StartBattle()
    {
        isInBattle++;
    }

    public void StopBattle()
    {
        isInBattle = Mathf.Max(0, isInBattle - 1);
    }

    /// <summary>Despawns every bullet this unit fired that is still flying.</summary>
    public void DespawnAllBullet()
    {
        foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToArray())
        {
            if (identity && identity.TryGetComponent(out Bullet bullet) && bullet.owner == this && bullet.IsSpawned)
            {
                bullet.Despawn();
            }
        }
    }

    public void SetRandomID(int id)
    {
        RandomID = id;
    }
    #endregion

    #region Movement
    /// <summary>Walks in direction from the next frame on, until Stop.</summary>
    public void Move(Vector2 direction)
    {
        moveInput = direction;
    }

    public void Stop()
    {
        moveInput = Vector2.zero;
        PrevVelocity = Vector3.zero;
    }

    /// <summary>Turns the aim toward position, by steeringSpeed of the way when steering.</summary>
    public void Aim(Vector2 position)
    {
        AimedPosition = useSteeringAim ? Vector2.Lerp(AimedPosition, position, Mathf.Clamp01(steeringSpeed)) : position;
    }

    /// <summary>Dashes toward targetPosition with the unit's dash module, if it has one.</summary>
    public void Dash(Vector3 targetPosition)
    {
        if (CurrentDashModule)
        {
            CurrentDashModule.Dash(targetPosition - transform.position);
        }
    }

    public virtual void ForceAimToPosition(Vector2 position)
    {
        AimedPosition = position;
    }

    /// <summary>This frame's walking velocity: the running one while running, else Input at the move speed.</summary>
    protected virtual Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (IsRunning)
        {
            return GetRunningVelocity();
        }
        return (Vector3)(Input.normalized * moveSpeed * moveSpeedMultiplier * localMoveSpeedMultiplier);
    }

    protected virtual Vector3 GetRunningVelocity()
    {
        return runningVelocity;
    }

    public virtual void SetRunningVelocity(Vector3 velocity)
    {
        runningVelocity = velocity;
    }

    /// <summary>Dashes at velocity, slowing down to a stop over time seconds.</summary>
    public void SetAttackDash(Vector3 velocity, EAttackDashCurveType curveType, float time)
    {
        attackDashVelocity = velocity;
        attackDashTime = time;
        attackDashElapsed = 0f;
    }

    public void ResetAttackDash()
    {
        attackDashTime = 0f;
        attackDashVelocity = Vector3.zero;
    }

    /// <summary>Moves at velocity while attacking, until ResetAttackMove.</summary>
    public void SetAttackMove(Vector3 velocity)
    {
        attackMoveVelocity = velocity;
    }

    public void ResetAttackMove()
    {
        attackMoveVelocity = Vector3.zero;
    }

    /// <summary>Moves the unit on the server, then on every client.</summary>
    public void ReqSetPosition(Vector3 position, bool teleport = false)
    {
        SetPosition(position, teleport);
        OnSetPositionServerside?.Invoke(position, teleport);
        RpcSetPosition(position, teleport);
    }

    [ClientRpc]
    private void RpcSetPosition(Vector3 position, bool teleport)
    {
        OnSetPositionClientside?.Invoke(position, teleport);
    }

    /// <summary>Puts the unit at position's ground point; a z above 0 lifts its body that high.</summary>
    public void SetPosition(Vector3 position, bool teleport)
    {
        transform.position = new Vector3(position.x, position.y);
        if (position.z > 0f && TopdownRigidbody)
        {
            TopdownRigidbody.YPosition = position.z;
        }
        if (teleport)
        {
            PrevVelocity = Vector3.zero;
        }
    }
    #endregion
}
