/*
 * Runs a networked unit's weapon: equipping, aiming, attack and sub-action input, magic casting,
 * and the animation events that drive them. The equipped weapon ID is a synced value, and its
 * change hook instantiates the weapon prefab, activates it and swaps the animator controller to
 * the weapon's wield setup. The aim position feeds shoulder rotation, the smoothed casting circle,
 * attack moves and dashes. Attack and sub-action presses pass through button-down buffers to the
 * weapon or to a spawned sub-action object, and animator events then report swing start, firing
 * and end. Casts either follow animator events or are stepped in Update by nonAnimationCastPhase,
 * and CancelAction unwinds all of these states together.
 */
using Mirror;
using UnityEngine;
using System;
using System.Collections.Generic;


public class WeaponController : NetworkBehaviour, IAimable, IAvatarStuckModule
{
    public UnitAvatar UnitAvatar { get; private set; }
    public Animator animator;
    /// <summary>
    /// Weapon instantiated and owned by this controller. CurrentWeaponInHand is the one currently
    /// activated, which is null after DeactivateCurrentWeapon while this stays set. Attack and
    /// sub-action input is ignored unless the two are the same object.
    /// </summary>
    private WeaponBasic equipped;
    public WeaponBasic CurrentWeaponInHand { get; private set; }
    /// <summary>
    /// Set only by Wield. It supplies the animator controller, shoulder position and swing rules of
    /// the weapon in hand, and is null when no weapon is wielded.
    /// </summary>
    private WeaponWieldEntity currentWieldEntity;
    
    public enum EEquipFailType
    {
        NotEnoughStatus,
        InBattle
    }
    #region 무기 장착
    /// <summary>
    /// -1 means no weapon. The server writes it directly or through CmdEquipWeapon, and
    /// HookWeaponChange turns the new ID into an instantiated weapon. UnequipWeapon resets it to
    /// -1, which is why UpdateWeapon saves and restores it around that call.
    /// </summary>
    [Header("무기 장착"), SyncVar(hook = nameof(HookWeaponChange))] public int currentEquippedWeaponID = -1;
    public bool HasWeapon() => equipped != null;
    public WeaponBasic GetWeapon() => equipped;
    #endregion

    #region 조준
    [Header("조준")] public WeaponShoulder shoulder;
    public WeaponShoulder subShoulder;
    public WeaponShoulder magicShoulder;
    public bool canTurnAround = false;
    public Transform castingCirclePoint;
    public Vector3 defaultShoulderPosition = new Vector3(0.2f, 0.3f);
    public Vector3 aimedPosition = Vector3.zero;
    /// <summary>
    /// Multiplies every shoulder offset in Wield and SetShoulderPositionScale. For example, a scale
    /// of 2 turns the default (0.2, 0.3) into (0.4, 0.6).
    /// </summary>
    private float shoulderPositionScale = 1f;
    /// <summary>
    /// Smoothed world position of the casting circle. Awake seeds it with the unit's position so
    /// the first frames do not glide in from the world origin.
    /// </summary>
    private Vector3 castingCirclePosition = Vector3.zero;
    #endregion 

    #region Attack System
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnBasicAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnDashAttack;
    public event Action<string> OnCustomSpriteAnimationRequest;
    public event Action<int> OnBeginAttackAnimation;
    public event Action<int> OnEndAttackAnimation;
    public event Action<int> OnSwing;
    public event Action OnStartAttackMove;
    public event Action OnEndAttackMove;
    public event Action OnStartJump;
    public event Action<WeaponSkillSubAction> OnBeginSubAction;
    public event Action<WeaponSkillSubAction> OnEndSubAction;
    public Action<WeaponBasic> OnWeaponUpdated;
    public Action<WeaponBasic> OnWeaponActivated;
    public event Action<WeaponBasic> OnWeaponEquippedForClient;
    public event Action<WeaponBasic> OnWeaponUnequipped;

    /// <summary>
    /// Swing index of the running attack animation, or -1 when none runs. BeginAttackAnimation sets
    /// it and EndAttckAnimation clears it. StartAttack uses it for the last-swing rule, and
    /// CreateSwingAnimation and EndAttckAnimation return early while it is -1.
    /// </summary>
    [Header("Swing")] private int currentAttackingAnimationId = -1;
    /// <summary>
    /// True between an accepted StartAttack and the next StopAttack. Further presses are ignored
    /// while it is set, and StopAttack does nothing unless it is set. It is set before the weapon
    /// checks, so a press with no weapon still needs a release to clear it.
    /// </summary>
    private bool attackButtonDownInputBuffer = false;
    private bool isLockedStreeing = false;
    /// <summary>
    /// Filled by the weapon or sub-action during one swing. BeginAttackAnimation clears it, so each
    /// swing starts with an empty list.
    /// </summary>
    private List<CombatBehaviour> sharedTargetInSwing = new List<CombatBehaviour>(); // 이번 공격에 대미지를 공유하는 타입들
    private NestedBoolean isAttackAnimationRunning = NestedBoolean.Default;
    private bool isAttackMove = false;
    /// <summary>
    /// True during an attack animation, during non-animation cast phase 0 or 1, or while a cast
    /// animation runs. DoCastValidation refuses a new cast whenever it is true.
    /// </summary>
    public bool IsAttacking => isAttackAnimationRunning.IsTrue() || nonAnimationCastPhase >= 0 || isCastAnimationRunning;
    public bool IsDirectAttacking => isAttackAnimationRunning.IsTrue();

    [Header("SubAction")]
    [SyncVar] public WeaponSkillSubAction curSubActionObject = null;
    public WeaponSkillSubAction CurrentSubAction => curSubActionObject;
    /// <summary>
    /// Same press/release pairing as the attack buffer, but it is checked and written in the
    /// server-side start and stop paths.
    /// </summary>
    private bool subActionButtonDownInputBuffer = false;
    public bool IsDoingSubAction => curSubActionObject != null;
    #endregion

    #region Magic System
    /// <summary>
    /// Replaced as a set by each CastButtonDown and all cleared by MagicEventAnimation_EndCast.
    /// Every call site uses ?., so a missing callback is a no-op. The two Func callbacks fall back
    /// to Cancel and false, which ends a cast.
    /// </summary>
    event Action<Transform, float> MagicEvent_BeginCast;
    event Func<EChannelingType> MagicEvent_IsChannelingMagic;
    event Action<Vector2, Vector2> MagicEvent_StartFire;
    event Func<bool> MagicEvent_IsUsingMagic;
    event Action MagicEvent_StopFire;
    event Action MagicEvent_EndCast;
    /// <summary>
    /// 애니메이션이 필요없는 일반 마법 캐스팅 상황일 때 Cast 로직을 진행하는 페이즈.
    /// -1 : 평범한 상황. 특수 캐스팅이 없음.
    /// 0 : 채널링 페이즈(또는 액션마법 사용 승인 대기페이즈)
    /// 1 : 사용중. 액션마법 사용중일 때는 일단 Fire()가 호출된시점부터.
    /// </summary>
    [Header("Non-Animation Magic Casting")]
    private int nonAnimationCastPhase = -1;
    /// <summary>
    /// Set by the BeginCast animation event and cleared by the EndCast event or CancelAction. While
    /// set, it blocks StartAttack and sub-action start.
    /// </summary>
    bool isCastAnimationRunning = false;
    #endregion

    private void Awake()
    {
        // A UnitAvatar must sit on the same GameObject; without one, the subscriptions below
        // throw.
        UnitAvatar = GetComponent<UnitAvatar>();
        UnitAvatar.OnDie += HandleDie;
        UnitAvatar.OnRevive += HandleRevive;
        castingCirclePosition = transform.position;
    }
    private void OnDestroy()
    {
        UnitAvatar.OnDie -= HandleDie;
        UnitAvatar.OnRevive -= HandleRevive;
    }
    public void DeactivateCurrentWeapon()
    {
        SetWeapon(null);
    }
    public void ActivateCurrentWeapon()
    {
        SetWeapon(equipped);
    }
    public EWeaponType GetCurrentWeaponType() => currentWieldEntity.weaponType;
    public bool CheckCurrentWeaponType(EWeaponType weaponType) => currentWieldEntity && weaponType == currentWieldEntity.weaponType;

    #region [CLIENT] 마법캐스팅 애니메이션 시뮬레이션
    private void Update()
    {
        #region Casting Circle
        // The target is a point 0.625 units from the unit toward aimedPosition, because direction
        // points from the aim back to the unit and is subtracted. If the aim equals the unit's
        // position, the normalized vector is zero and the target is the unit itself.
        var direction = (transform.position - aimedPosition).normalized;
        var distance = 0.625f;
        var targetPosition = transform.position - direction * distance;
        // Each frame closes a 5*deltaTime share of the remaining gap. At 60 fps that is about 8%
        // per frame, so the circle eases in rather than snapping.
        castingCirclePosition += 5f * Time.deltaTime * (targetPosition - castingCirclePosition);
        castingCirclePoint.transform.position = castingCirclePosition;
        #endregion

        #region Non-Animation Magic Casting
        // Phase 0 polls the channeling callback every frame. Cancel, or no callback at all, ends
        // the cast and returns to -1. Success moves to phase 1 and fires. Any other result keeps
        // waiting.
        if (nonAnimationCastPhase == 0)
        {
            var result = MagicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;

            if (result == EChannelingType.Cancel)
            {
                MagicEvent_StopFire?.Invoke();
                MagicEvent_EndCast?.Invoke();
                nonAnimationCastPhase = -1;
            }
            else if (result == EChannelingType.Success)
            {
                nonAnimationCastPhase = 1;
                MagicEventAnimation_StartFire();
            }
        }
        else if (nonAnimationCastPhase == 1)
        {
            // Phase 1 keeps the cast alive only while the using callback returns true. A missing
            // callback counts as false and ends the cast on the next frame.
            var result = MagicEvent_IsUsingMagic?.Invoke() ?? false;
            if (!result)
            {
                MagicEvent_StopFire?.Invoke();
                MagicEvent_EndCast?.Invoke();
                nonAnimationCastPhase = -1;
            }
        }
        #endregion
    }
    #endregion

    #region 조준
    public void Aim(Vector2 position)
    {
        // AbsoluteAim alone only stores the position; this path also rotates the shoulders.
        if (equipped == null) return; // 무기가 없으면 조준할 필요 없음
        AbsoluteAim(position);
        UpdateShoulderAim();
    }

    public void AbsoluteAim(Vector2 position)
    {
        aimedPosition = position;
    }

    public void UpdateShoulderAim()
    {
        float angle = BratavexUtility.GetAngle(aimedPosition, transform.position);
        // When canTurnAround is false this is always true. Otherwise it is true only when the aim
        // is level with or above the unit.
        bool flipNormalWeaponSprite = (canTurnAround == false || aimedPosition.y >= transform.position.y);
        shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        shoulder.Aim(flipNormalWeaponSprite);

        // The sub shoulder adds the weapon's offset, multiplied by the rigidbody's Direction
        // value, to the main angle. Without sub-weapon aim it is reset to zero rotation.
        if (equipped && equipped.useSubWeaponAim)
            subShoulder.transform.eulerAngles = new Vector3(0, 0, angle + equipped.subWeaponAngelAimOffset * UnitAvatar.TopdownRigidbody.Direction);
        else
            subShoulder.transform.eulerAngles = new Vector3(0, 0, 0);
        subShoulder.Aim(flipNormalWeaponSprite);

        if (magicShoulder)
        {
            magicShoulder.transform.eulerAngles = new Vector3(0, 0, angle);
            magicShoulder.Aim(flipNormalWeaponSprite);
        }

        if (equipped)
        {
            equipped.Aim(aimedPosition);
        }
    }
    #endregion

    #region Weapon Equip/Unequip
    public void EquipWeapon(int weaponID)
    {
        // Both branches only change the synced ID; the weapon itself is built by HookWeaponChange.
        if (isServer)
        {
            ServerEquipWeapon(weaponID);
        }
        else
        {
            CmdEquipWeapon(weaponID);
        }
    }

    [Server]
    private void ServerEquipWeapon(int weaponID)
    {
        currentEquippedWeaponID = weaponID;
    }

    [Command]
    private void CmdEquipWeapon(int weaponID)
    {
        currentEquippedWeaponID = weaponID;
    }

    public void UpdateWeapon(WeaponEntity entity)
    {
        // entity uses Unity's object truth test, so null or destroyed entities log an error and
        // return, leaving any current weapon untouched.
        if (entity == false) { Debug.LogError("장착할 무기가 없습니다"); return; }

        // Any running action is cancelled before the old weapon is removed, so no attack or cast
        // state outlives its weapon.
        UnitAvatar.CancelCurrentAction();
        
        if(equipped != null)
        {
            // UnequipWeapon writes -1 into the synced ID; restoring the saved value keeps the ID
            // of the weapon being equipped.
            int newWeaponID = currentEquippedWeaponID;
            UnequipWeapon();
            currentEquippedWeaponID = newWeaponID;
        }

        var prefab = Instantiate(entity.mainWeaponPrefab);
        WeaponBasic weapon = prefab.GetComponent<WeaponBasic>();
        weapon.ConnectEntity(entity);
        weapon.Equip(this);

        equipped = weapon;
        // Copies the avatar's stencil colour onto each weapon body and the sub-weapon. Renderers
        // that are missing are skipped.
        if (UnitAvatar.stencilSolidColor)
        {
            foreach (var body in weapon.weaponBodies)
            {
                if (body.weaponStencilRenderer)
                {
                    body.weaponStencilRenderer.color = UnitAvatar.stencilSolidColor.color;
                }
            }
            if(weapon.subWeapon && weapon.subWeapon.weaponStencilRenderer)
            {
                weapon.subWeapon.weaponStencilRenderer.color = UnitAvatar.stencilSolidColor.color;
            }
        }
        // Activation and wielding happen before the events fire, so listeners already see the new
        // weapon in hand and its animator controller.
        SetWeapon(equipped);
        OnWeaponEquippedForClient?.Invoke(weapon);
        OnWeaponUpdated?.Invoke(weapon);
    }
    #endregion Weapon Equip/Unequip

    #region Weapon Unequip
    public void UnequipWeapon()
    {
        // With nothing equipped this returns without touching the synced ID.
        if (!equipped) return;
        currentEquippedWeaponID = -1;
        equipped.Unequip();
        // Listeners get the weapon before it is destroyed. OnWeaponUpdated then reports null.
        OnWeaponUnequipped?.Invoke(equipped);
        Destroy(equipped.gameObject);
        equipped = null;
        OnWeaponUpdated?.Invoke(equipped);
        Debug.Log("Weapon Unequipped");
    }
    #endregion Weapon Unequip

    #region Weapon Wield
    public void SetWeapon(WeaponBasic weapon)
    {
        // CancelAction runs first, while the old controller is still on the animator, so its
        // triggers and cast callbacks are reset before the swap.
        CancelAction();
        if (CurrentWeaponInHand != null)
        {
            CurrentWeaponInHand.Deactivate();
        }

        if (weapon)
        {
            weapon.Activate();
            Wield(weapon.Entity.wieldEntity);
            // Puts the shoulder's swing point at the equipped weapon's fire point.
            // CreateSwingAnimation and sub-actions fire from this point.
            shoulder.swingPoint.localPosition = equipped.firePoint.localPosition;
            OnWeaponActivated?.Invoke(weapon);
        }
        else
        {
            // Passing null clears the animator controller and returns the shoulder to its default
            // position.
            Wield(null);
        }
        CurrentWeaponInHand = weapon;
    }

    public void SetShoulderPositionScale(float scale)
    {
        shoulderPositionScale = scale;
        if (currentWieldEntity)
        {
            shoulder.SetPosition(currentWieldEntity.shoulderPosition * shoulderPositionScale);
        }
        else
        {
            shoulder.SetPosition(defaultShoulderPosition * shoulderPositionScale);
        }
        // The sub shoulder uses a fixed base of (-0.2, 0.2); a scale of 0.5 puts it at (-0.1,
        // 0.1).
        subShoulder.SetPosition(new Vector2(-0.2f, 0.2f) * shoulderPositionScale);
    }

    private void Wield(WeaponWieldEntity entity)
    {
        currentWieldEntity = entity;
        if (currentWieldEntity)
        {
            animator.runtimeAnimatorController = currentWieldEntity.wieldingController;
            shoulder.SetPosition(currentWieldEntity.shoulderPosition * shoulderPositionScale);
        }
        else
        {
            animator.runtimeAnimatorController = null;
            shoulder.SetPosition(defaultShoulderPosition * shoulderPositionScale);
        }
        subShoulder.SetPosition(new Vector2(-0.2f, 0.2f) * shoulderPositionScale);
        // Rebind followed by Update(0) applies the new controller's default state in this frame
        // rather than at the next animator tick.
        animator.Rebind();
        animator.Update(0);
    }

    public void DoWeaponSubAction(WeaponSkillSubAction subActionObject)
    {
        if (UnitAvatar.CanMove == false && HasWeapon() == false) return;
        if (equipped == null || CurrentWeaponInHand == null)
        {
            return;
        }
        if (equipped != CurrentWeaponInHand)
        {
            return;
        }
        if (!CurrentWeaponInHand.isActiveAndEnabled)
        {
            return;
        }
    }

    /// <summary>
    /// Puts the in-hand weapon's wield controller back after a sub-action has used its own, and
    /// clears the synced sub-action reference. It needs CurrentWeaponInHand to be set.
    /// </summary>
    public void RestoreWeaponAnimation()
    {
        animator.runtimeAnimatorController = CurrentWeaponInHand.Entity.wieldEntity.wieldingController;
        animator.Rebind();
        animator.Update(0);
        curSubActionObject = null;
        Debug.Log("Restore Weapon Animation");
    }
    #endregion Weapon Wield

    #region Attack and Skill Controller
    
    [ClientRpc]  // 서버에서 호출해도 모두에게 실행
    public void RpcStartAttack()
    {
        StartAttack();
    }

    [ClientRpc]
    public void RpcStopAttack()
    {
        StopAttack();
    }

    [Command] // 클라이언트에서만 서버로 전송 가능
    public void CmdStartAttack()
    {
        // Commands run on the server, which relays the press to every client through
        // RpcStartAttack. StartAttack and its buffer therefore run separately on each client.
        RpcStartAttack();
    }

    [Command]
    public void CmdStopAttack()
    {
        RpcStopAttack();
    }

    public void StartAttack()
    {
        // Casting and the input buffer are checked before the buffer is set, so a press made
        // during a cast is dropped entirely instead of being held.
        if (UnitAvatar.CanMove == false) return;
        if (attackButtonDownInputBuffer) return;
        if (isCastAnimationRunning || nonAnimationCastPhase >= 0) return;
        attackButtonDownInputBuffer = true;
        if (equipped == null || CurrentWeaponInHand == null)
        {
            return;
        }
        if (equipped != CurrentWeaponInHand)
        {
            return;
        }
        if (!CurrentWeaponInHand.isActiveAndEnabled)
        {
            return;
        }
        // Unity's object truth test: a null or destroyed sub-action sends the press to the weapon.
        if (curSubActionObject == false)
        {
            // With countOfSwingAction 3, swings are numbered 0 to 2. During swing 2, a press is
            // dropped unless allowInputBufferOnLastSwing is true.
            if(currentWieldEntity.allowInputBufferOnLastSwing == false && currentAttackingAnimationId == currentWieldEntity.countOfSwingAction - 1) { return; }
            CurrentWeaponInHand.StartAttack();
        }
        else
        {
            curSubActionObject.StartAttackInput();
        }
    }

    public void StopAttack()
    {
        if (attackButtonDownInputBuffer == false) return;
        // The buffer is cleared before any weapon checks, so a release always re-arms StartAttack
        // even with no weapon in hand.
        attackButtonDownInputBuffer = false;
        if (equipped == null || CurrentWeaponInHand == null)
        {
            return;
        }
        if (equipped != CurrentWeaponInHand)
        {
            return;
        }
        if (curSubActionObject == false)
        {
            CurrentWeaponInHand.StopAttack();
        }
        else
        {
            curSubActionObject.StopAttackInput();
        }
    }
    #endregion Attack and Skill Controller

    #region Sub Action
    public void StartSubAction()
    {
        if (isServer)
        {
            LocalStartSubAction();
        }
        else
        {
            CmdStartSubAction();
        }
    }

    [Command]
    private void CmdStartSubAction()
    {
        LocalStartSubAction();
    }

    [Server]
    private void LocalStartSubAction()
    {
        if (UnitAvatar.CanMove == false) return;
        if (isCastAnimationRunning) return;
        if (subActionButtonDownInputBuffer) return;

        subActionButtonDownInputBuffer = true;

        if (equipped == null || CurrentWeaponInHand == null)
        {
            return;
        }
        if (equipped != CurrentWeaponInHand)
        {
            return;
        }
        if (!CurrentWeaponInHand.isActiveAndEnabled)
        {
            return;
        }

        // Instantiate Sub Action
        var prefab = CurrentWeaponInHand.subActionPrefab;
        // The instance gets its controller before NetworkServer.Spawn, so it is set when the
        // object is spawned. The weapon is then notified, and the synced reference is stored last.
        var instance = Instantiate(prefab);
        instance.Networkcontroller = this;

        NetworkServer.Spawn(instance.gameObject);
        CurrentWeaponInHand.OnCreateSubAction(instance);

        curSubActionObject = instance;
    }

    public void StopSubAction()
    {
        if (isServer)
        {
            LocalStopSubAction();
        }
        else
        {
            CmdStopSubAction();
        }
    }

    [Command]
    public void CmdStopSubAction()
    {
        LocalStopSubAction();
    }

    public void LocalStopSubAction()
    {
        // Only a release that follows an accepted press reaches the sub-action. Stopping is sent
        // to clients through the sub-action's RpcStop.
        if (subActionButtonDownInputBuffer == false) return;
        subActionButtonDownInputBuffer = false;
        if (equipped == null || CurrentWeaponInHand == null)
        {
            return;
        }
        if (equipped != CurrentWeaponInHand)
        {
            return;
        }
        if (!CurrentWeaponInHand.isActiveAndEnabled)
        {
            return;
        }
        if (curSubActionObject)
        {
            curSubActionObject.RpcStop();
        }
    }
    #endregion Sub Action

    #region Cast

    /// <summary>
    /// 주문 캐스킹을 시작하기 위한 조건 체크
    /// </summary>
    /// <returns></returns>
    public bool DoCastValidation()
    {
        return equipped && CurrentWeaponInHand != null && IsAttacking == false && IsDoingSubAction == false;
    }
    /// <summary>
    /// Overwrites any previous callbacks. Magic that needs a casting animation only sets the
    /// channeling flag, and animator events then call the MagicEventAnimation methods below. Other
    /// magic enters phase 0 at once and Update drives the rest. This method does not call
    /// DoCastValidation itself.
    /// </summary>
    public void CastButtonDown(EquippedMagicInstance slot,
        Action<Transform, float> onBeginCast,
        Func<EChannelingType> isChannelingMagic,
        Action<Vector2, Vector2> onStartFire,
        Func<bool> isUsingMagic,
        Action onStopFire,
        Action onEndCast)
    {
        MagicEvent_BeginCast = onBeginCast;
        MagicEvent_IsChannelingMagic = isChannelingMagic;
        MagicEvent_StartFire = onStartFire;
        MagicEvent_IsUsingMagic = isUsingMagic;
        MagicEvent_StopFire = onStopFire;
        MagicEvent_EndCast = onEndCast;

        if (slot.MagicCharm.ContainedMagic.requireCastingAnimation)
        {
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, true);
        }
        else
        {
            nonAnimationCastPhase = 0;
            MagicEvent_BeginCast?.Invoke(magicShoulder.swingPoint, 0.33f); // 캐스팅 애니메이션 없는 주문은 하드코딩한다.
        }
    }

    /// <summary>
    /// 모든 행동을 중단합니다.
    /// </summary>
    public void CancelAction()
    {
        // The weapon's triggers and magic flags are reset only while the animator runs the in-hand
        // weapon's wield controller.
        if (animator.runtimeAnimatorController &&
            animator.runtimeAnimatorController == CurrentWeaponInHand.Entity.wieldEntity.wieldingController)
        {
            animator.SetTrigger(AnimHashContainer.Instance.StuckHash);
            animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, false);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, false);
            animator.ResetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
        }
        
        // A live non-animation cast gets its stop and end callbacks before the phase resets. A
        // cast driven by animation only has its flag cleared here.
        if (nonAnimationCastPhase >= 0)
        {
            MagicEvent_StopFire?.Invoke();
            MagicEvent_EndCast?.Invoke();
        }
        isCastAnimationRunning = false;
        nonAnimationCastPhase = -1;
        UnitAvatar.ResetAttackDash();
        // Ending the attack move and attack animation here releases the movement block and
        // steering lock. EndAttckAnimation is guarded by its -1 check, so repeated cancels
        // decrement blockMoveByInput only once.
        EndAttackMove();
        EndAttckAnimation();
        EndSubAction();

        if(equipped) equipped.Stuck();

        if (isParryInvincibleApplied)
        {
            EndDodgeInvincible_Parry();
        }

        // Destroys the spawned sub-action on the server. EndSubAction runs first, so its end hooks
        // fire before it is destroyed.
        EndSubActionAnimation();
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Greys the weapon's sprite renderers on death, and HandleRevive restores white. Stencil
    /// renderers are left unchanged.
    /// </summary>
    private void HandleDie(DamageInstance damage)
    {
        if (equipped)
        {
            foreach (var body in equipped.weaponBodies)
            {
                if (body.weaponSpriteRenderer)
                {
                    body.weaponSpriteRenderer.color = new Color(0.5f, 0.5f, 0.5f);
                }
            }
            if(equipped.subWeapon && equipped.subWeapon.weaponSpriteRenderer)
            {
                equipped.subWeapon.weaponSpriteRenderer.color = new Color(0.5f, 0.5f, 0.5f);
            }
        }
    }

    private void HandleRevive()
    {
        if (equipped)
        {
            foreach (var body in equipped.weaponBodies)
            {
                if (body.weaponSpriteRenderer)
                {
                    body.weaponSpriteRenderer.color = new Color(1, 1, 1);
                }
            }
            if (equipped.subWeapon && equipped.subWeapon.weaponSpriteRenderer)
            {
                equipped.subWeapon.weaponSpriteRenderer.color = new Color(1, 1, 1);
            }
        }
    }
    #endregion

    #region Animation Event

    #region Swing Control
    /// <summary>
    /// (애니메이션 이벤트 리시버) 공격 애니메이션 중이면 방향 전환을 잠급니다.
    /// </summary>
    public void LockSteering()
    {
        // Steering is locked only while an attack animation runs. The 0.001 speed is restored to 1
        // by UnlockSteering, and the flag makes an unlock without a lock do nothing.
        if (isAttackAnimationRunning.IsFalse()) return;
        UnitAvatar.steeringSpeed = 0.001f;
        isLockedStreeing = true;
    }

    /// <summary>
    /// (애니메이션 이벤트 리시버) 잠긴 방향 전환을 풉니다.
    /// </summary>
    public void UnlockSteering()
    {
        if (!isLockedStreeing) return;
        UnitAvatar.steeringSpeed = 1f;
        isLockedStreeing = false;
    }

    public void ResetSharedTargetList()
    {
        sharedTargetInSwing.Clear();
    }
    #endregion

    private void HookWeaponChange(int oldValue, int newValue)
    {
        // The lookup result goes straight to UpdateWeapon, which logs and returns if nothing is
        // found.
        var entity = WeaponDatabase.FindWeaponById(newValue);
        UpdateWeapon(entity);
    }

    /// <summary>
    /// (애니메이션 이벤트 리시버) 소드 스프라이트가 커스텀한 애니메이션을 실행. CrystalIcaria_Spell_fire_with_blue_swing, CrystalIcaria_Spell_fire_only
    /// </summary>
    /// <param name="request"></param>
    public void CustomAnimationRequest(string request)
    {
        OnCustomSpriteAnimationRequest?.Invoke(request);
    }

    /// <summary>
    /// (애니메이션 이벤트 리시버) 공격 애니메이션 시작
    /// </summary>
    public void BeginAttackAnimation(int swingId)
    {
        // Stores the swing index, blocks movement input, stops the unit and refreshes aim before
        // the weapon's own begin hook runs. EndAttckAnimation undoes each of these.
        currentAttackingAnimationId = swingId;
        isAttackAnimationRunning.SetValue(true);
        OnBeginAttackAnimation?.Invoke(swingId);
        UnitAvatar.blockMoveByInput++;
        UnitAvatar.Stop();
        UpdateShoulderAim();
        CurrentWeaponInHand.BeginAttackAnimation();
        animator.SetBool(AnimHashContainer.instance.IsAttackingHash, true);
        ResetSharedTargetList();
        LockSteering();
    }

    public void EndAttckAnimation()
    {
        // The -1 guard makes a second call a no-op, so CancelAction and the animation event can
        // both call this.
        if (currentAttackingAnimationId == -1) return;
        int endedSwingId = currentAttackingAnimationId;
        currentAttackingAnimationId = -1;
        isAttackAnimationRunning.SetValue(false);
        OnEndAttackAnimation?.Invoke(endedSwingId);
        // Pairs with the increment in BeginAttackAnimation; each started swing gives back exactly
        // one block.
        UnitAvatar.blockMoveByInput--;
        CurrentWeaponInHand.EndAttackAnimation();
        animator.SetBool(AnimHashContainer.instance.IsAttackingHash, false);
        UnlockSteering();
    }
    #endregion

    #region Sub Action
    public void BeginSubAction()
    {
        if (!curSubActionObject) return;
        curSubActionObject.BeginSubAction();
        OnBeginSubAction?.Invoke(curSubActionObject);
    }
    public void EndSubAction()
    {
        if (!curSubActionObject) return;
        curSubActionObject.EndSubAction();
        OnEndSubAction?.Invoke(curSubActionObject);
    }
    public void EndSubActionAnimation()
    {
        if (!curSubActionObject) return;

        if (isServer)
        {
            NetworkServer.Destroy(curSubActionObject.gameObject);
        }
    }
    #endregion

    #region Weapon Animation Control
    public void CreateSwingAnimation()
    {
        // Fires only on the server and only during an attack animation. A sub-action also receives
        // the swing point's rotation, while the weapon receives only its position.
        if (currentAttackingAnimationId == -1) return;
        if (!isServer) return;
        OnSwing?.Invoke(currentAttackingAnimationId);

        if (curSubActionObject)
        {
            curSubActionObject.Fire(currentAttackingAnimationId, shoulder.swingPoint.position, shoulder.swingPoint.eulerAngles, sharedTargetInSwing, 1f);
        }
        else
        {
            CurrentWeaponInHand.Fire(currentAttackingAnimationId, shoulder.swingPoint.position, sharedTargetInSwing, 1f);
        }
    }

    public void SetSortingOrderOfWeapon_InFrontOfOwner(int bodyIdx)
    {
        if (CurrentWeaponInHand == null) return;
        CurrentWeaponInHand.SetSortingOrderOfWeapon_InFrontOfOwner(bodyIdx);
    }

    public void SetSortingOrderOfWeapon_BehindOwner(int bodyIdx)
    {
        if (CurrentWeaponInHand == null) return;
        CurrentWeaponInHand.SetSortingOrderOfWeapon_BehindOwner(bodyIdx);
    }
    #endregion

    #region Magic Animation Event
    public void MagicEventAnimation_BeginCast()
    {
        isCastAnimationRunning = true;
        MagicEvent_BeginCast?.Invoke(castingCirclePoint, 0.33f);
    }

    public void MagicEventAnimation_CheckChannelingMagic()
    {
        var result = MagicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;
        Debug.Log(result);
        // The channeling flag stays true only for Channeling. Cancel also fires the failure
        // trigger, and Success clears the flag without a trigger.
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, result == EChannelingType.Channeling);
        if (result == EChannelingType.Cancel)
        {
            animator.SetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
        }
    }

    public void MagicEventAnimation_StartFire()
    {
        // Fires from the magic shoulder's swing point toward the aim. Phase 0 in Update also calls
        // this when channeling succeeds.
        MagicEvent_StartFire?.Invoke(magicShoulder.swingPoint.position, aimedPosition);
    }

    public void MagicEventAnimation_CheckUsingMagic()
    {
        bool result = MagicEvent_IsUsingMagic?.Invoke() ?? false;
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, result);
    }

    public void MagicEventAnimation_StopFire()
    {
        MagicEvent_StopFire?.Invoke();
    }

    public void MagicEventAnimation_EndCast()
    {
        // The end callback runs only for a cast that started through the animation event. All six
        // callbacks are then cleared, so any non-animation phase still running sees Cancel or
        // false on the next Update and resets to -1.
        if (isCastAnimationRunning)
        {
            isCastAnimationRunning = false;
            MagicEvent_EndCast?.Invoke();
        }
        MagicEvent_BeginCast = null;
        MagicEvent_IsChannelingMagic = null;
        MagicEvent_StartFire = null;
        MagicEvent_IsUsingMagic = null;
        MagicEvent_StopFire = null;
        MagicEvent_EndCast = null;
    }
    #endregion

    #region Attack Move
    public void StartAttackMove(float speed)
    {
        // Movement points from the unit toward the aim at the given speed. The start event fires
        // only on the transition into an attack move.
        Vector3 newSpeed = (aimedPosition - UnitAvatar.transform.position).normalized;
        UnitAvatar.SetAttackMove(newSpeed * speed);
        if(!isAttackMove)
        {
            isAttackMove = true;
            OnStartAttackMove?.Invoke();
        }
    }

    public void EndAttackMove()
    {
        // The avatar's attack move is reset on every call, but the end event fires only if a move
        // was running.
        UnitAvatar.ResetAttackMove();
        if(isAttackMove) 
        { 
            isAttackMove = false;
            OnEndAttackMove?.Invoke();
        }
    }

    public void AttackDash(string param)
    {
        if (!isServer) return; // 행동의 결정은 오롯이 서버만이 결정한다.
        // The parameter holds speed and duration separated by a slash; "8/0.2" gives speed 8 for
        // 0.2. Any other number of parts is ignored.
        string[] args = param.Trim().Split('/');
        if (args.Length != 2) return;

        float speed = BratavexUtility.ParseToFloat(args[0]);
        float duration = BratavexUtility.ParseToFloat(args[1]);
        Vector3 velocity = (aimedPosition - UnitAvatar.transform.position).normalized * speed;
        UnitAvatar.SetAttackDash(velocity, EAttackDashCurveType.Deceleration, duration);
    }

    public void AttackDash_Input(string param)
    {
        if (!isServer) return; // 행동의 결정은 오롯이 서버만이 결정한다.
        string[] args = param.Trim().Split('/');
        if (args.Length != 2) return;

        float speed = BratavexUtility.ParseToFloat(args[0]);
        float duration = BratavexUtility.ParseToFloat(args[1]);
        Vector2 lastDir = (aimedPosition - UnitAvatar.transform.position).normalized;
        // Uses the movement input when it is non-zero, otherwise the aim direction. The input is
        // not normalized, so an input of (0.5, 0) at speed 8 gives a velocity of (4, 0).
        Vector2 dir = (UnitAvatar.Input.magnitude <= 0) ? lastDir : UnitAvatar.Input;
        Vector2 velocity = dir * speed;
        UnitAvatar.SetAttackDash((Vector3)velocity, EAttackDashCurveType.Deceleration, duration);
    }

    public void Jump(float time)
    {
        // The start event fires only when the avatar has a TopdownRigidbody.
        if (!UnitAvatar.TopdownRigidbody) return;
        OnStartJump?.Invoke();
    }
    #endregion

    #region Dodge Invincibility Window
    /// <summary>
    /// Keeps StartDodgeInvincible and StopDodgeInvincible paired on UnitAvatar. Repeated starts or
    /// stops are ignored, and CancelAction ends the window if one is open.
    /// </summary>
    private bool isParryInvincibleApplied = false;

    /// <summary>
    /// 패리 무적을 시작합니다.
    /// </summary>
    public void StartDodgeInvincible_Parry()
    {
        if (isParryInvincibleApplied) return;
        isParryInvincibleApplied = true;
        UnitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Parry);
    }

    /// <summary>
    /// 패리 무적을 종료합니다.
    /// </summary>
    public void EndDodgeInvincible_Parry()
    {
        if (!isParryInvincibleApplied) return;
        isParryInvincibleApplied = false;
        UnitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Parry);
    }
    #endregion
}
