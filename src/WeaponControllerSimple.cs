/*
 * Drives a networked character's weapon, aim and attack-animation state. On clients, each frame
 * rotates the shoulder pivots toward a point. Button presses on clients go to the server through
 * Commands, where they are forwarded to the equipped WeaponSimple. The server owns the swing id,
 * the move-block counter, projectile creation and weapon spawning, while clients apply the
 * visuals: aim, effects and animator speed. Magic casting stores six server-side callbacks that
 * are then driven either by animation events (the MagicEventAnimation_* methods) or, for casts
 * without animation, by polling in Update. Parry and fury invincibility windows are timed on the
 * server, starting at minus the client's latency.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// Most state changes run only where isServer is true, and visuals only where isClient is true; on
/// a host both branches run in the same call.
/// </summary>
public class WeaponControllerSimple : NetworkBehaviour, IAvatarStuckModule, ICastAnimation
{
    [Header("Attack Dash")]
    public GameObject[] attackDashFxPrefabsByDirection = new GameObject[0];
    
    [Header("Animator")]
    public Animator animator;
    public StudioEventEmitter attackDashSoundEvent;
    public GameObject iceDashFxPrefab;
    public StudioEventEmitter iceDashSoundEvent;

    [Header("Weapon")]
    public WeaponSimple currentWeapon;
    /// <summary>
    /// Animator layer index currently switched on; SetWeaponAnimationLayer treats 0 as no extra
    /// layer and never changes its weight.
    /// </summary>
    private int currentWeaponAnimationLayer;
    /// <summary>
    /// When set, LocalEquipWeapon rejects equips flagged fromTownObject and tells clients through
    /// RpcEquipWeaponFailed.
    /// </summary>
    public bool onlyCanUseDefaultWeapon;
    public string currentWeaponForm = "";

    [Header("Aim")]
    [SyncVar]
    public Vector3 attackDirection = Vector3.zero;
    public Vector3 NetworkattackDirection { get => attackDirection; set => attackDirection = value; }
    /// <summary>
    /// World point the local client aims at; Update follows it while idle, and AttackDash reads it
    /// on the server to pick the dash direction.
    /// </summary>
    public Vector3 aimedPositionClientside = Vector3.zero;

    [Header("Swing")]
    [SyncVar]
    public int currentWeaponSwing = -1;
    public int NetworkcurrentWeaponSwing { get => currentWeaponSwing; set => currentWeaponSwing = value; }
    [SyncVar]
    public bool aimSync = true;
    public bool IsCastAnimationRunning
    {
        get { return isCastAnimationRunning; }
    }
    /// <summary>
    /// Input buffer window opened by AllowInputBuffer; an empty string means none, and the Begin,
    /// End and Cancel paths clear it.
    /// </summary>
    public string allowedInputBufferName = "";
    
    [Header("Shoulder")]
    public WeaponShoulder shoulder;
    public WeaponShoulder subShoulder;
    public Transform mainWeaponParent;     
    public Transform subWeaponParent;
    /// <summary>
    /// When false, Aim treats every aim as upside, whatever the vertical position of the aim point.
    /// </summary>
    public bool canTurnAround;
    public bool isUpsideAimed;
    [SyncVar]
    public bool attackDirectionAiming = false;
    public bool NetworkattackDirectionAiming { get => attackDirectionAiming; set => attackDirectionAiming = value; }
    
    /// <summary>
    /// Makes StartGuard and StopGuard alternate, so ActivateGuard and InactivateGuard are never
    /// called twice in a row.
    /// </summary>
    bool isGuardEnabled = false;

    [Header("Magic")]
    public WeaponShoulder magicShoulder;
    /// <summary>
    /// Server-side flag, true from MagicEventAnimation_BeginCast until MagicEventAnimation_EndCast;
    /// it keeps EndCast from being invoked twice, and Update holds the aim on attackDirection while
    /// it is set.
    /// </summary>
    bool isCastAnimationRunning = false;
    
    /// <summary>
    /// -1 idle, 0 waiting for the channeling result (polled each Update), 1 firing until
    /// IsUsingMagic reports false; only casts started without animation use it.
    /// </summary>
    private int nonAnimationCastPhase = -1;
    /// <summary>
    /// 애니메이션 캐스트 Phase.
    /// -1 : (-) 미사용
    ///  0 : 차징을 애니메이션 없이 차징 실패 체크
    ///  1 : 사용중
    /// </summary>

    [Header("Components")]
    public UnitAvatar unitAvatar;

    //스킬의 차징 컨트롤러에서 UI 업데이트를 위해 사용하는 값
    [SyncVar]
    public float chargingRatioForUI = 0;
    /// <summary>
    /// Property wrapper that writes the synced field; LocalEquipWeapon resets it to 0 on every
    /// equip.
    /// </summary>
    public float NetworkchargingRatioForUI { get => chargingRatioForUI; set => chargingRatioForUI = value; }
    
    // 무기 장착 / 해제에 따른 parameter를 받아야 할 무언가의 객체들에게
    // 네트워크에서 호출해야함
    public Action<WeaponSimple> OnWeaponEquippeedServerside;
    [Serializable]
    public enum EWeaponEquipResult { Success, Failed_OnlyCanUseDefaultWeapon }
    /// <summary>
    /// As invoked here, it only ever receives Failed_OnlyCanUseDefaultWeapon.
    /// </summary>
    public Action<EWeaponEquipResult> OnWeaponEquippFailedClientside;
    public Action<WeaponSimple> OnWeaponEquippeedClientside;

    // 공격 / 공격 끝 시점에 대한 Event
    // No Skill, UnitAvatar에 연결
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnBasicAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnDashAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnSpecialAttack;
    public Action<bool, ProjectileBase> OnSwingCreated;
    public Action<ProjectileBase> OnSwingCreated_Dash;
    public Action<ProjectileBase> OnSwingCreated_Special;
    
    public Action<int> OnBeginAttackAnimation;
    public Action OnEndAttackAnimation;
    public Action OnBeginDashAttackAnimation;
    public Action<int> OnBeginSpecialAttackAnimation;
    public Action OnEndSpecialAttackAnimation;

    /// <summary>
    /// Invoked on the server with the swing index after a basic-attack projectile has been created.
    /// </summary>
    public Action<int> OnBaisAttackSwing;
    /// <summary>
    /// Invoked on the server after a special-attack projectile is created; the fully manual path
    /// passes -1.
    /// </summary>
    public Action<int> OnSpecialAttackSwing;

    [Header("Fury Invincible")]
    public float furyInvincibleTime = 0.18f;
    /// <summary>
    /// Counts up from minus the client latency while the window is active, so the window ends
    /// furyInvincibleTime seconds after the timer reaches zero.
    /// </summary>
    private float furyInvincibleTimer;
    bool isFuryInvincibleApplied;

    [Header("Parry Invincible")]
    public float parryInvincibleTime = 0.18f;
    private float parryInvincibleTimer;
    bool isParryInvincibleApplied;
    
    /// <summary>
    /// Callbacks from CastButtonDownServerside, held only on the server; each cast replaces them
    /// with plain assignment, and EndCast and CancelAction clear all six.
    /// </summary>
    private event Action MagicEvent_BeginCast;
    private event Func<EChannelingType> MagicEvent_IsChannelingMagic;
    private event Action<Vector2> MagicEvent_StartFire;
    private event Func<bool> MagicEvent_IsUsingMagic;
    private event Action MagicEvent_StopFire;
    private event Action MagicEvent_EndCast;
    
    
    /// <summary>
    /// Records whether this controller added one to unitAvatar.NetworkblockMoveByInput, so the
    /// shared counter is decremented exactly once per increment.
    /// </summary>
    bool moveBlockedFromServer = false;

    [Header("MP Consumed Special Attack")] 
    public int mpConsumedAttackTriggerFromAnimationValue;

    public void SetMpConsumedAttackTriggerFromAnimationValue(int value)
    {
        mpConsumedAttackTriggerFromAnimationValue = value;
    }

    public void ResetMpConsumedAttackTriggerFromAnimation()
    {
        mpConsumedAttackTriggerFromAnimationValue = 0;
    }

    #region Inspector Stuffs
    /// <summary>
    /// Rotates the main and magic shoulders to the angle from the avatar to aimPoint, sets facing
    /// from the horizontal offset, and flags upside when turning is disabled or the point lies
    /// above the avatar.
    /// </summary>
    public void Aim(Vector2 aimPoint)
    {
        {
            float angle = BratavexUtility.GetAngle(aimPoint, (Vector2)transform.position);
            bool upside = canTurnAround == false || aimPoint.y > transform.position.y;

            // 옆 방향에 대한 처리 순서 수정
            unitAvatar.TopdownRigidbody.Direction = aimPoint.x - transform.position.x;

            // Shoulder 처리 + isUpside 처리
            shoulder.aimedPosition = aimPoint;
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
            // The sub shoulder only receives the upside flag; its rotation is not set here.
            shoulder.Aim(upside);

            // 사이드 웨폰에 대한 처리
            subShoulder.Aim(upside);

            // 마법 손에 대한 처리
            magicShoulder.transform.eulerAngles = new Vector3(0, 0, angle);

            isUpsideAimed = upside;
        }
    }
    #endregion

    /// <summary>
    /// Client aim each frame, then polling for a cast without animation, then the server
    /// invincibility timers.
    /// </summary>
    void Update()
    {
        // 클라이언트에서 항상 Aim을 당겨와서 적용
        if(isClient)
        {
            if(aimSync)
            {
                // While idle the aim follows the cursor; during a swing or cast it locks to
                // attackDirection, so the weapon stays on the attack's heading even if the cursor
                // moves.
                if (currentWeaponSwing == -1 && !isCastAnimationRunning)
                {
                    Aim(aimedPositionClientside);
                }
                else
                {
                    Aim((Vector2)(transform.position + attackDirection));
                }
            }
            else
            {
                if (currentWeaponSwing == -1 && !isCastAnimationRunning)
                {
                    Vector3 delta = aimedPositionClientside - transform.position;
                    // For example, avatar at (0,0) and cursor at (3,2) gives an aim at (3,0),
                    // which keeps the shoulder level.
                    Vector3 aimPosition = transform.position + new Vector3(delta.x, 0f);
                    
                    Aim(aimPosition);
                }
                else
                {
                    Vector3 aimPosition = transform.position + new Vector3(attackDirection.x, 0f);
                    
                    Aim(aimPosition);   
                }     
            }
        }
        
        // 애니메이션 없는 마법 캐스팅
        if (nonAnimationCastPhase == 0)
        {
            // With no callback registered the result counts as Cancel, so the phase always ends
            // rather than waiting forever.
            EChannelingType now = MagicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;
            
            if (now == EChannelingType.Cancel)
            {
                // 캐스팅 실패
                MagicEvent_StopFire?.Invoke();
                MagicEvent_EndCast?.Invoke();
                // Failure path: stop, end, and return to idle without firing.
                nonAnimationCastPhase = -1;
            } 
            else if (now == EChannelingType.Success)
            {
                // 캐스팅 성공 -> Phase 1로 변경
                nonAnimationCastPhase = 1;
                // The phase becomes 1 before firing, so the next frame starts polling
                // IsUsingMagic; the fire call itself only acts on the server.
                MagicEventAnimation_StartFire();
            }
        }
        else if (nonAnimationCastPhase == 1)
        {
            // A missing callback counts as not using, which ends the cast on the next frame.
            if ((MagicEvent_IsUsingMagic?.Invoke() ?? false) == false)
            {
                MagicEvent_StopFire?.Invoke();
                MagicEvent_EndCast?.Invoke();
                nonAnimationCastPhase = -1;
            }
        }
        
        if (isServer)
        {
            // The timer starts negative (minus latency), so with a time of 0.18 and a latency of
            // 0.05 the invincibility ends about 0.23 seconds after it starts.
            if (isFuryInvincibleApplied == true)
            {
                furyInvincibleTimer += Time.deltaTime;
                if (furyInvincibleTimer >= furyInvincibleTime)
                {
                    isFuryInvincibleApplied = false;
                    unitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Counter);
                }
            }

            
            if (isParryInvincibleApplied == true)
            {
                parryInvincibleTimer += Time.deltaTime;
                if (parryInvincibleTimer >= parryInvincibleTime)
                {
                    isParryInvincibleApplied = false;
                    unitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Parry);
                }
            }
        }
    }

    public bool HasWeapon()
    {
        // Uses Unity's object-to-bool conversion, which is false for null and for destroyed
        // objects.
        return currentWeapon;
    }

    public bool HasRangedWeapon()
    {
        return currentWeapon && currentWeapon.isRangedWeapon;
    }

    /// <summary>
    /// Resets every action in progress. It ends the swing through EndAttckAnimation (which releases
    /// the move block on the server), stops the guard, cancels the weapon action, drops the magic
    /// callbacks without invoking StopFire or EndCast, then resets the animator parameters and
    /// fires the Stuck trigger.
    /// </summary>
    public void CancelAction()
    {
        if (currentWeaponSwing != -1)
        {
            // Called before the magic fields are cleared, so end listeners still run with the old
            // state in place.
            EndAttckAnimation();
        }
         
        if (isGuardEnabled == true)
        {
            StopGuard();
        }
        
        if (currentWeapon)
        {
            currentWeapon.CancelWeaponAction();
        }
        
        ResetMpConsumedAttackTriggerFromAnimation();

        isCastAnimationRunning = false;
        MagicEvent_BeginCast = null;
        MagicEvent_IsChannelingMagic = null;
        MagicEvent_StartFire = null;
        MagicEvent_IsUsingMagic = null;
        MagicEvent_StopFire = null;
        MagicEvent_EndCast = null;
        
        NetworkattackDirectionAiming = false;

        allowedInputBufferName = "";
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, false);
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, false);
        animator.ResetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);

        // Trigger is set on whichever side calls; the animator parameters below are reset the same
        // way.
        animator.SetTrigger(AnimHashContainer.Instance.StuckHash);
        animator.SetInteger(AnimHashContainer.Instance.SweepNumHash, 0);
        animator.SetInteger(AnimHashContainer.Instance.FuryNumHash, 0);
        animator.SetBool(AnimHashContainer.Instance.IsChargingHash, false);
        animator.SetBool(AnimHashContainer.Instance.GuardHash, false);
    }

    #region Weapon Equipping
    /// <summary>
    /// On the server the equip runs at once; on a client it becomes a Command, which Mirror only
    /// accepts from the object's owning client by default.
    /// </summary>
    public void EquipWeapon(bool fromTownObject, int weaponID, bool showFx = false)
    {
        if (isServer)
        {
            LocalEquipWeapon(fromTownObject, weaponID, showFx);
        }
        else
        {
            CmdEquipWeapon(fromTownObject, weaponID, showFx);
        }
    }

    [Command] void CmdEquipWeapon(bool fromTownObject, int weaponID, bool showFx) { LocalEquipWeapon(fromTownObject, weaponID, showFx); }
    [Server]
    void LocalEquipWeapon(bool fromTownObject, int weaponID, bool showFx)
    {
        // A default-only avatar refuses equips that come from town objects; clients are told
        // through an Rpc and nothing else changes.
        if(onlyCanUseDefaultWeapon && fromTownObject == true)
        {
            RpcEquipWeaponFailed();
            return;
        }

        // The current action is cancelled before the old weapon is destroyed, so no swing keeps
        // running with a destroyed weapon.
        unitAvatar.CancelCurrentAction();

        // 이전 무기 파괴
        if (currentWeapon)
        {
            // This also fires OnWeaponEquippeedServerside with null before the new weapon's event
            // fires below.
            LocalUnequipWeapon();
        }


        #region 테스트 코드

        // 무기 판별
        WeaponEntity entity = WeaponDatabase.FindWeaponById(weaponID);
        // The prefab comes from the database entry, and SetEntity gives the new instance the
        // entry's id.
        GameObject go = Instantiate(entity.mainWeaponPrefab);
        WeaponSimple weapon = go.GetComponent<WeaponSimple>();
        weapon.SetEntity(entity.id);

        // A null connection means no client owns this object, so the weapon is spawned without an
        // owner; otherwise it gets the same owner as this object.
        if(connectionToClient == null)
        {
            // 마을 오브젝트
            NetworkServer.Spawn(go, (NetworkConnection)null); // host
        }
        else
        {
            // 그외 모든 오브젝트
            NetworkServer.Spawn(go, gameObject); // client (with ownership)
        }

        weapon.Networkowner = this;

        OnWeaponEquippeedServerside?.Invoke(weapon);

        NetworkchargingRatioForUI = 0f;

        // Rpc 통해 Owner 동기화
        RpcEquipWeapon(weapon);

        #endregion
        
        if(showFx == true)
        {
            Vector3 pos = unitAvatar.transform.position;
            float y = unitAvatar.TopdownActor.CenterYPos;
            // Position and body height are captured on the server and sent to clients, which spawn
            // the pooled effect.
            RpcCreateWeaponEquipFx(pos, y);
        }
        
        if(unitAvatar.Inventory != null)
        {
            using (new GridInventory.Permission(unitAvatar.Inventory))
            {
            }
        }
    }

    [ClientRpc]
    void RpcEquipWeaponFailed()
    {
        OnWeaponEquippFailedClientside?.Invoke(EWeaponEquipResult.Failed_OnlyCanUseDefaultWeapon);
    }

    [ClientRpc]
    private void RpcCreateWeaponEquipFx(Vector3 pos, float y)
    {
        // Spawns a pooled effect by name at the server-supplied position, then offsets its body
        // height.
        SpriteFx fx = SpriteFx.Pool.Spawn("CommonExplosionFx", pos);
        fx.SetBodyYPos(y);
    }

    [ClientRpc] void RpcEquipWeapon(WeaponSimple weapon) { OnWeaponEquippeedClientside?.Invoke(weapon); }
    #endregion

    #region Weapon Unequipping
    /// <summary>
    /// Same routing as EquipWeapon: direct on the server, a Command from a client.
    /// </summary>
    public void UnequipWeapon()
    {
        if (isServer)
        {
            LocalUnequipWeapon();
        }
        else
        {
            CmdUnequipWeapon();
        }
    }

    [Command] void CmdUnequipWeapon() { LocalUnequipWeapon(); }
    
    [Server]
    void LocalUnequipWeapon()
    {
        unitAvatar.CancelCurrentAction();
        if (currentWeapon)
        {
            // NetworkServer.Destroy removes the weapon on every client, and clearing the field
            // makes HasWeapon false at once.
            NetworkServer.Destroy(currentWeapon.gameObject);
            currentWeapon = null;
            
            OnWeaponEquippeedServerside?.Invoke(null);
        }
    }
    #endregion

    #region Attack
    public void SetShoulderPositionScale(float scale)
    {
        
    }
    
    //둘다, 서버측에서 공격하기로 결정하고,
    //서버에서 swing을 만들어서, 클라들한테 전파
    public void AttackButtonDown(Vector2 attackDirection, int dashAttack)
    {
        if (isServer)
        {
            NetworkattackDirection = attackDirection;
            if (currentWeapon)
            {
                currentWeapon.AttackButtonDown(dashAttack);
            }
        }
        else
        {
            // The client sends its direction in the Command, and the server writes the synced
            // field.
            CmdAttackButtonDown(attackDirection, dashAttack);        
        }
    }

    [Command] void CmdAttackButtonDown(Vector2 attackDirection, int dashAttack)
    {
        NetworkattackDirection = attackDirection;
        if (currentWeapon)
        {
            currentWeapon.AttackButtonDown(dashAttack);
        }
    }
    
    
    /// <summary>
    /// The release does not change attackDirection; the press set it.
    /// </summary>
    public void AttackButtonUp()
    {
        if (isServer)
        {
            if (currentWeapon)
            {
                currentWeapon.AttackButtonUp();
            }
        }
        else
        {
            CmdAttackButtonUp();        
        }
    }

    [Command] void CmdAttackButtonUp()
    {
        if (currentWeapon)
        {
            currentWeapon.AttackButtonUp();
        }
    }
    #endregion
    #region Subattack
    /// <summary>
    /// Same pattern as the main attack: set the direction, then forward to the weapon on the
    /// server.
    /// </summary>
    public void SubAttackButtonDown(Vector2 attackDirection)
    {
        if (isServer)
        {
            NetworkattackDirection = attackDirection;
            if (currentWeapon)
            {
                currentWeapon.SubAttackButtonDown();
            }
        }
        else
        {
            CmdSubAttackButtonDown(attackDirection);
        }
    }

    [Command] void CmdSubAttackButtonDown(Vector2 attackDirection)
    {
        NetworkattackDirection = attackDirection;
        if (currentWeapon)
        {
            currentWeapon.SubAttackButtonDown();
        }
    }
    
    public void SubAttackButtonUp()
    {
        if (isServer)
        {
            if (currentWeapon)
            {
                currentWeapon.SubAttackButtonUp();
            }
        }
        else
        {
            CmdSubAttackButtonUp();
        }
    }

    [Command] void CmdSubAttackButtonUp()
    {
        if (currentWeapon)
        {
            currentWeapon.SubAttackButtonUp();
        }
    }
    #endregion

    #region Reload
    /// <summary>
    /// This class reports no reload input; subclasses may override it.
    /// </summary>
    public virtual bool HasReloadInput
    {
        get { return false; }
    }
    
    /// <summary>
    /// Same server and Command split as the attack buttons, with the direction stored before
    /// forwarding.
    /// </summary>
    public void ReloadButtonDown(Vector2 attackDirection)
    {
        if (isServer)
        {
            NetworkattackDirection = attackDirection;
            if (currentWeapon)
            {
                currentWeapon.ReloadButtonDown();
            }
        }
        else
        {
            CmdReloadButtonDown(attackDirection);
        }
    }
    
    [Command] void CmdReloadButtonDown(Vector2 attackDirection)
    {
        NetworkattackDirection = attackDirection;
        if (currentWeapon)
        {
            currentWeapon.ReloadButtonDown();
        }
    }
    
    public virtual void ReloadButtonUp()
    {
        if (isServer)
        {
            if (currentWeapon)
            {
                currentWeapon.ReloadButtonUp();
            }
        }
        else
        {
            CmdReloadButtonUp();
        }
    }

    [Command]
    void CmdReloadButtonUp()
    {
        if (currentWeapon)
        {
            currentWeapon.ReloadButtonUp();
        }
    }
    #endregion
    #region Casting
    /// <summary>
    /// Converts a world point into an offset from the avatar, for example avatar (2,1) and point
    /// (5,5) gives (3,4); it does nothing on clients.
    /// </summary>
    public void SetAttackDirection(Vector2 attackPoint)
    {
        if (isServer)
        {
            NetworkattackDirection = attackPoint - (Vector2)transform.position;
        }
    }

    /// <summary>
    /// Stores the cast callbacks and aims attackDirection at the target, then picks a path. If the
    /// magic needs a cast animation and MAGICQUICKCAST is 0 or less, the Channeling bool hands
    /// control to animation events. Otherwise phase 0 starts, BeginCast fires at once and Update
    /// polls; on the quick-cast path the skill controller also skips the cast motion.
    /// </summary>
    public void CastButtonDownServerside(
        SkillController skillController, 
        Charm_Magic magic,
        Vector2 attackPoint,
        Action onBeginCast,
        Func<EChannelingType> isChannelingMagic,
        Action<Vector2> onStartFire, 
        Func<bool> isUsingMagic,
        Action onStopFire,
        Action onEndCast)
    {
        // 클라이언트에 넘겨 줄 필요 없이 서버에서 처리
        MagicEvent_BeginCast = onBeginCast;
        MagicEvent_IsChannelingMagic = isChannelingMagic;
        MagicEvent_StartFire = onStartFire;
        MagicEvent_IsUsingMagic = isUsingMagic;
        MagicEvent_StopFire = onStopFire;
        MagicEvent_EndCast = onEndCast;

        // Written before either path, so the aim locks toward the target as soon as a cast begins.
        NetworkattackDirection = attackPoint - (Vector2)transform.position;
        if (magic.ContainedMagic.requireCastingAnimation)
        {
            if (unitAvatar.GetCustomStatUnsafe("MAGICQUICKCAST") <= 0)
            {
                animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, true);
            }
            else
            {
                nonAnimationCastPhase = 0;
                MagicEvent_BeginCast?.Invoke();
                skillController.SkipCastMotion();
            }
        }
        else
        {
            nonAnimationCastPhase = 0;
            MagicEvent_BeginCast?.Invoke();
        }
    }
    #endregion
    #region Swings
    /// <summary>
    /// Starts a standard attack swing. On the server it clears the input buffer, publishes the fire
    /// id, blocks movement once, and notifies listeners and the weapon. On clients it sets the
    /// animator speed. A fire id of -1 is logged as an error, but the method still continues.
    /// </summary>
    public void BeginAttackAnimation(int fireId)
    {
        if (fireId == -1)
        {
            Debug.LogError("BeginAttackAnimationFullyManual : fireId == -1");
        }
        
        if (isServer)
        {
            if (!string.IsNullOrEmpty(allowedInputBufferName))
            {
                // AllowInputBuffer has to come after Begin, because the line below wipes any
                // buffer set earlier.
                Debug.LogWarning($"이미 Input Buffer 지정되어 있음. AllowInputBuffer 함수가 BeginAttackAnimation보다 먼저 실행되면 안됨 : {allowedInputBufferName}");
            }
            allowedInputBufferName = "";
            NetworkcurrentWeaponSwing = fireId;

            // The flag makes repeated Begin calls before an End add only one to the shared block
            // counter.
            if (moveBlockedFromServer == false)
            {
                unitAvatar.NetworkblockMoveByInput++;
                moveBlockedFromServer = true;
            }
            
            OnBeginAttackAnimation?.Invoke(fireId);
            if (currentWeapon)
            {
                currentWeapon.StartBasicAttackAnimation(fireId);
                currentWeapon.OnStartAttackServerside?.Invoke(fireId);
            }
        }

        if (isClient)
        {
            // Speed is read from stats when the swing starts, so stat changes made mid-swing take
            // effect on the next one.
            UpdateAnimatorAttackSpeed();
        }
    }
    
    /// <summary>
    /// 이 함수 호출 시 updateBlockInputMove는 직접 값을 조절해 줘야 함.
    /// 조절했다면 EndAttckAnimation이 호출될 때 적절하게 원래 값 처리도 되어야 함.
    /// </summary>
    /// <param name="fireId"></param>
    public void BeginAttackAnimationFullyManual(int fireId)
    {
        if (fireId == -1)
        {
            Debug.LogError("BeginAttackAnimationFullyManual : fireId == -1");
        }
        
        if (isServer)
        {
            NetworkcurrentWeaponSwing = fireId;
            
            OnBeginAttackAnimation?.Invoke(fireId);
        }
    }
    
    /// <summary>
    /// Like BeginAttackAnimation, but it also stops the current dash and calls the weapon's
    /// dash-attack start; its event carries no fire id.
    /// </summary>
    public void BeginDashAttackAnimation(int fireId)
    {
        if (fireId == -1)
        {
            Debug.LogError("BeginSpecialAttackAnimation : fireId == -1");
        }
        
        if (isServer)
        {
            allowedInputBufferName = "";
            NetworkcurrentWeaponSwing = fireId;
            
            if (moveBlockedFromServer == false)
            {
                unitAvatar.NetworkblockMoveByInput++;
                moveBlockedFromServer = true;
            }
            unitAvatar.CurrentDashModule.StopDash(true);
            
            OnBeginDashAttackAnimation?.Invoke();
            if (currentWeapon)
            {
                currentWeapon.StartDashAttackAnimation(fireId);
            }
        }
        
        if (isClient)
        {
            UpdateAnimatorAttackSpeed();
        }
    }
    
    /// <summary>
    /// Like BeginAttackAnimation, but it calls the weapon's special start and sets the animator
    /// speed from the special-attack-speed stat.
    /// </summary>
    public void BeginSpecialAttackAnimation(int fireId)
    {
        if (fireId == -1)
        {
            Debug.LogError("BeginSpecialAttackAnimation : fireId == -1");
        }
        
        if (isServer)
        {
            allowedInputBufferName = "";
            NetworkcurrentWeaponSwing = fireId;
            
            if (moveBlockedFromServer == false)
            {
                unitAvatar.NetworkblockMoveByInput++;
                moveBlockedFromServer = true;
            }
            
            OnBeginSpecialAttackAnimation?.Invoke(fireId);
            if (currentWeapon)
            {
                currentWeapon.StartSpecialAttackAnimation(fireId);
            }
        }
        
        if (isClient)
        {
            UpdateAnimatorSpecialAttackSpeed();
        }
    }
    
    /// <summary>
    /// 이 함수 호출 시 updateBlockInputMove는 직접 값을 조절해 줘야 함.
    /// 조절했다면 EndAttckAnimation이 호출될 때 적절하게 원래 값 처리도 되어야 함.
    /// </summary>
    /// <param name="fireId"></param>
    public void BeginSpecialAttackAnimationFullyManual(int fireId)
    {
        if (fireId == -1)
        {
            Debug.LogError("BeginSpecialAttackAnimationFullyManual : fireId == -1");
        }
        
        if (isServer)
        {
            NetworkcurrentWeaponSwing = fireId;
            
            OnBeginSpecialAttackAnimation?.Invoke(fireId);
        }
    }
    
    /// <summary>
    /// Ends the current swing. It returns at once when no swing is running, so a second call does
    /// nothing. On the server it clears the mp value and buffer, resets the swing id, releases the
    /// move block this controller added, resets SweepNum, tells clients to play Attack_Stop and
    /// then tells the weapon.
    /// </summary>
    public void EndAttckAnimation()
    {
        if (currentWeaponSwing == -1)
        {
            return;
        }
        
        if (isServer)
        {
            ResetMpConsumedAttackTriggerFromAnimation();
            allowedInputBufferName = "";
            NetworkcurrentWeaponSwing = -1;

            // Only undoes an increment this controller made, which keeps the shared counter
            // balanced with the manual Begin variants that never add to it.
            if (moveBlockedFromServer)
            {
                unitAvatar.NetworkblockMoveByInput--;
                moveBlockedFromServer = false;
            }
            
            OnEndAttackAnimation?.Invoke();

            SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 0);

            RpcEndAttackAnimation();
            if (currentWeapon)
            {
                currentWeapon.EndAttackAnimation();
            }
        }
    }
    
    /// <summary>
    /// 이 함수 호출 시 updateBlockInputMove는 직접 값을 조절해 줘야 함.
    /// 조절했다면 EndAttckAnimation이 호출될 때 적절하게 원래 값 처리도 되어야 함.
    /// </summary>
    public void EndAttackAnimationFullyManual()
    {
        if (currentWeaponSwing == -1)
        {
            return;
        }
        
        if (isServer)
        {
            NetworkcurrentWeaponSwing = -1;
            OnEndAttackAnimation?.Invoke();
        }
    }
    
    [ClientRpc]
    void RpcEndAttackAnimation()
    {
        unitAvatar.RequestCustomSpriteAnimation("Attack_Stop");
    }

    /// <summary>
    /// A later call replaces an earlier one with no warning, and every Begin and End clears it.
    /// </summary>
    public void AllowInputBuffer(string bufferName)
    {
        // 아무런 경고 없이 그냥 덮어씀.
        allowedInputBufferName = bufferName;
    }

    /// <summary>
    /// Every instance with a weapon plays the swing effect, while only the server creates the
    /// projectile along the synced attackDirection with the pending mp value, then resets that
    /// value to 0.
    /// </summary>
    public void CreateBasicAttackSwing(int idx)
    {
        if (currentWeapon)
        {
            currentWeapon.CreateBasicAttackSwingFx(idx);
        }
        if (isServer)
        {
            currentWeapon.CreateBasicAttackProjectile(idx, this.attackDirection, null, 1.0f, mpConsumedAttackTriggerFromAnimationValue);
            ResetMpConsumedAttackTriggerFromAnimation();
            OnBaisAttackSwing?.Invoke(idx);
        }
    }

    /// <summary>
    /// Server-only projectile along a caller-given direction instead of attackDirection; no effect
    /// is played here.
    /// </summary>
    public void CreateBasicAttackSwing_ManualDirection(int idx, Vector2 direction)
    {
        if (isServer)
        {
            currentWeapon.CreateBasicAttackProjectile(idx, direction, null, 1.0f, mpConsumedAttackTriggerFromAnimationValue);
            ResetMpConsumedAttackTriggerFromAnimation();
            OnBaisAttackSwing?.Invoke(idx);
        }
    }

    /// <summary>
    /// Fires from the main shoulder's swing point with a caller-given mp amount; the pending mp
    /// value set by animation is neither used nor reset.
    /// </summary>
    public void CreateBasicAttackSwingFullyManual(NewWeaponFireData data, int idx, Vector2 direction, int mpConsumed)
    {
        if (isServer)
        {
            currentWeapon.CreateBasicAttackProjectileFullyManual(data, idx, shoulder.swingPoint.position, direction, null, 1.0f, mpConsumed);
            OnBaisAttackSwing?.Invoke(idx);
        }
    }

    /// <summary>
    /// The effect uses the shoulder's current rotation, and the projectile starts from the weapon's
    /// dash fire position; no swing event is raised for dash attacks.
    /// </summary>
    public void CreateDashAttackSwing(int idx)
    {
        if (currentWeapon)
        {
            currentWeapon.CreateDashSwingFx(idx, currentWeapon.FirePosition_DashAttack(),
                shoulder.transform.eulerAngles);
        }
        if (isServer)
        {
            currentWeapon.CreateDashAttackProjectile(idx, currentWeapon.FirePosition_DashAttack(), this.attackDirection, null, 1.0f, 1.0f, mpConsumedAttackTriggerFromAnimationValue);
            ResetMpConsumedAttackTriggerFromAnimation();
        }
    }
    
    /// <summary>
    /// Same split as the dash swing, using the weapon's special fire position, and it raises
    /// OnSpecialAttackSwing with the index.
    /// </summary>
    public void CreateSpecialAttackSwing(int idx)
    {
        if (currentWeapon)
        {
            currentWeapon.CreateSpecialSwingFx(idx, currentWeapon.FirePosition_SpecialAttack(), shoulder.transform.eulerAngles);
        }
        
        if (isServer)
        {
            currentWeapon.CreateSpecialAttackProjectile(idx, currentWeapon.FirePosition_SpecialAttack(), this.attackDirection, null, 1.0f, 0 ,0,  mpConsumedAttackTriggerFromAnimationValue);
            ResetMpConsumedAttackTriggerFromAnimation();
            OnSpecialAttackSwing?.Invoke(idx);
        }
    }
    
    /// <summary>
    /// Passes every projectile parameter straight through, then raises OnSpecialAttackSwing with -1
    /// because no swing index applies.
    /// </summary>
    public void CreateSpecialAttackSwingFullyManual(NewWeaponFireData data, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        if (isServer)
        {
            currentWeapon.CreateSpecialAttackProjectileFullyManual(data, position, aimedDelta, sharedTarget, attackDashScale, bonusDamage, bonusDamagePercent, mpConsumed);
            OnSpecialAttackSwing?.Invoke(-1);
        }
    }
    
    /// <summary>
    /// Forwards to the equipped weapon; a weapon must be equipped when this is called.
    /// </summary>
    public void SetSortingOrder_MainWeapon(int order)
    {
        currentWeapon.SetSortingOrder_MainWeapon(order);
    }
    
    public void SetSortingOrder_SubWeapon(int order)
    {
        currentWeapon.SetSortingOrder_SubWeapon(order);
    }
    #endregion
    
    #region Magic Stuffs
    /// <summary>
    /// Animation event that opens an animated cast: the server marks the cast as running and fires
    /// BeginCast, and clients refresh the animator attack speed.
    /// </summary>
    public void MagicEventAnimation_BeginCast()
    {
        if (isServer)
        {
            isCastAnimationRunning = true;
            MagicEvent_BeginCast?.Invoke();
        }
        if (isClient)
        {
            UpdateAnimatorAttackSpeed();
        }
    }
    
    /// <summary>
    /// Asks the skill for the channeling state. The Channeling bool stays true only while the
    /// result is Channeling, and Cancel also fires the failed trigger, so a Success result just
    /// clears the bool.
    /// </summary>
    public void MagicEventAnimation_CheckChannelingMagic()
    {
        if (isServer)
        {
            EChannelingType result = MagicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;
            
            Debug.Log(result);
            
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, result == EChannelingType.Channeling);
            if (result == EChannelingType.Cancel)
            {
                animator.SetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
            }
        }
    }
    
    public void MagicEventAnimation_StartFire()
    {
        if (isServer)
        {
            // Fires from the magic shoulder's swing point, which Aim rotates toward the target.
            MagicEvent_StartFire?.Invoke(magicShoulder.swingPoint.position);    
        }
    }
    
    public void MagicEventAnimation_CheckUsingMagic()
    {
        if (isServer)
        {
            // With no callback registered the result is false, which lets the animator leave its
            // using state.
            bool result = MagicEvent_IsUsingMagic?.Invoke() ?? false;
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, result);
        }
    }
    
    public void MagicEventAnimation_StopFire()
    {
        if (isServer)
        {
            MagicEvent_StopFire?.Invoke();
        }
    }
    
    /// <summary>
    /// Closes a cast. EndCast fires only if BeginCast marked the cast as running, so it runs at
    /// most once per cast, while the callbacks are cleared every time.
    /// </summary>
    public void MagicEventAnimation_EndCast()
    {
        if (isServer)
        {
            if (isCastAnimationRunning == true)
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
    }
    #endregion
    
    #region Action Lock
    public void StartAttackMove(float speed)
    {
    }
    
    public void EndAttackMove()
    {
    }
    
    /// <summary>
    /// Parses "speed/time" with an optional third token "dash", for example "8/0.2/dash", then
    /// starts a decelerating dash of that speed toward aimedPositionClientside; it returns silently
    /// when fewer than two tokens are present.
    /// </summary>
    public void AttackDash(string param)
    {
        if (isServer == false)
        {
            return;
        }
        
        // 애니메이션 / 기본이동 사용할 때의 Attack Dash는 이걸로
        string[] parsedData = param.Trim().Split('/');
        if (parsedData.Length < 2) { return; }
        
        float speed = BratavexUtility.ParseToFloat(parsedData[0]);
        float time = BratavexUtility.ParseToFloat(parsedData[1]);
        
        // Input 방향이 아닌 AimedPos로 설정
        Vector3 aimDirection = (aimedPositionClientside - unitAvatar.transform.position).normalized;
        // The direction is normalized first, so speed alone sets the dash strength.
        Vector3 dashVector = aimDirection * speed;
        unitAvatar.SetAttackDash(dashVector, EAttackDashCurveType.Deceleration, time);

        if (parsedData.Length >= 3 && parsedData[2] == "dash")
        {
            if (attackDashFxPrefabsByDirection.Length > 0)
            {
                float angle = BratavexUtility.GetAngleFromVector(new Vector2(dashVector.x, dashVector.y));
                // The half-step shift centers each sector on its direction. With 8 prefabs the
                // step is 45, so an angle of 10 gives 32.5 (index 0), and an angle of -30 gives
                // -7.5, which wraps to 352.5 (index 7).
                float step = 360f / attackDashFxPrefabsByDirection.Length;

                float spawnAngle = angle + (step * 0.5f);
                if (spawnAngle < 0f)
                {
                    spawnAngle += 360f;
                }
                
                RpcCreateAttackDashFx(spawnAngle, angle);
            }
        }
    }

    [ClientRpc]
    void RpcCreateAttackDashFx(float angle, float defaultAngle)
    {
        // Each client recomputes the step from its own prefab array to turn the angle into an
        // index.
        if (attackDashFxPrefabsByDirection.Length > 0)
        {
            float step = 360f / attackDashFxPrefabsByDirection.Length;
            int spawnDirectionIdx = Mathf.FloorToInt(angle / step);
            // Angles just under 360, such as 350 shifted to 372.5 with 8 prefabs, give index 8,
            // which wraps back to 0.
            if (spawnDirectionIdx >= attackDashFxPrefabsByDirection.Length)
            {
                spawnDirectionIdx = 0;
            }

            GameObject prefab = attackDashFxPrefabsByDirection[spawnDirectionIdx];
            SpriteFx fx = SpriteFx.Pool.Spawn(prefab, transform.position);
        }

        // With the DEFLECTINGICE stat above 0, the ice effect follows the unshifted dash angle,
        // rides on the avatar, and its sound plays instead of the normal dash sound.
        if (unitAvatar.GetCustomStatUnsafe("DEFLECTINGICE") > 0)
        {
            if (iceDashFxPrefab)
            {
                SpriteFx sFx = SpriteFx.Pool.Spawn(iceDashFxPrefab, transform.position);
                sFx.SetRotation(new Vector3(0f, 0f, defaultAngle));
                sFx.SetBodyYPos(0.33f);
                sFx.SetParent(transform);
                
                // 틴트 관련
                sFx.SetTransparentOnMultiplayer(true, unitAvatar.isOwned ? 1 : 0);

                // 사거리 확대에 대한 영향
                float newScale = 1 + unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100f;
                sFx.SetScale(Vector3.one * newScale);
            }
            if (iceDashSoundEvent) {
                iceDashSoundEvent.Play();
            }
        } else if (attackDashSoundEvent)
        {
            attackDashSoundEvent.Play();
        }
    }

    /// <summary>
    /// 인풋 벡터를 용납하는 대쉬
    /// dash Speed / dash time
    /// </summary>
    /// <param name="param"></param>
    public void AttackDash_Input(string param)
    {
        if (isServer == false)
        {
            return;
        }
        
        // 도형 스킬에서 사용하는 대쉬 (기본 이동 시 & special 미사용)
        string[] parsedData = param.Trim().Split('/');
        if (parsedData.Length < 2)
        {
            return;
        }
        
        float speed = BratavexUtility.ParseToFloat(parsedData[0]);
        float time = BratavexUtility.ParseToFloat(parsedData[1]);

        Vector2 aimDirection = (aimedPositionClientside - unitAvatar.transform.position).normalized;
        Vector2 dashDirection = unitAvatar.Input.magnitude <= 0f ? aimDirection : unitAvatar.Input;

        Vector2 dashVector = dashDirection * speed;
        unitAvatar.SetAttackDash(dashVector, EAttackDashCurveType.Deceleration, time);

        if (parsedData.Length >= 3 && parsedData[2] == "dash")
        {
            if (attackDashFxPrefabsByDirection.Length > 0)
            {
                float angle = BratavexUtility.GetAngleFromVector(dashVector);
                float step = 360f / attackDashFxPrefabsByDirection.Length;

                float spawnAngle = angle + (step * 0.5f);
                if (spawnAngle < 0f)
                {
                    spawnAngle += 360f;
                }
                
                RpcCreateAttackDashFx(spawnAngle, angle);
            }
        }
    }
    
    /// <summary>
    /// Runs once per guard on the server and passes the owner's measured latency into
    /// ActivateGuard.
    /// </summary>
    public void StartGuard()
    {
        if (isServer == true && isGuardEnabled == false)
        {
            isGuardEnabled = true;
            
            float latency = BratavexNetworkManager.CalculateLatency(connectionToClient);
            Debug.Log("Client Latency Time: " + latency);
            unitAvatar.ActivateGuard(190, true, latency);
        }
    }
    
    public void StopGuard()
    {
        if (isServer == true && isGuardEnabled == true)
        {
            isGuardEnabled = false;
            unitAvatar.InactivateGuard();
        }
    }
    #endregion

    #region Animator Stuffs
    /// <summary>
    /// Thin wrappers that set animator parameters by hash on whichever side calls them.
    /// </summary>
    public void SetAnimationTrigger(int hash)
    {
        animator.SetTrigger(hash);
    }
    
    public void ResetAnimationTrigger(int hash)
    {
        animator.ResetTrigger(hash);
    }
    
    public void SetAnimationBool(int hash, bool value)
    {
        animator.SetBool(hash, value);
    }
    
    public void SetAnimationInt(int hash, int value)
    {
        animator.SetInteger(hash, value);
    }

    public void ResetSharedTargetList()
    {
    }

    public void CustomAnimationRequest(string request)
    {
        unitAvatar.RequestCustomSpriteAnimation(request);
    }

    public void Jump(float time)
    {
    }

    #endregion
    
    /// <summary>
    /// Server-only message to the equipped weapon; a weapon must be present.
    /// </summary>
    public void SendMessageToWeapon(string message)
    {
        if (isServer)
        {
            currentWeapon.ReceiveMessage(message);
        }
    }
    
    /// <summary>
    /// Client-side counterpart that calls ReceiveMessageClientside on the equipped weapon.
    /// </summary>
    public void SendMessageToWeaponClientside(string message)
    {
        if (isClient)
        {
            currentWeapon.ReceiveMessageClientside(message);
        }
    }

    /// <summary>
    /// The server broadcasts the clip name, and the Rpc skips the host, so only remote clients play
    /// it there.
    /// </summary>
    public void SendAnimationPlayInfo(string clipName)
    {
        if (isServer)
        {
            RpcPlayAnimation(clipName);
        }
    }
    
    [ClientRpc]
    void RpcPlayAnimation(string clipName)
    {
        if (!isServer)
        {
            animator.Play(clipName);
        }
    }
    
    /// <summary>
    /// Switches the old layer off (weight 0 and its bool, for example "2Enabled" for layer 2), then
    /// switches the new one on; layer 0 is never changed.
    /// </summary>
    public void SetWeaponAnimationLayer(int animationLayer)
    {
        if (currentWeaponAnimationLayer != 0)
        {
            animator.SetLayerWeight(currentWeaponAnimationLayer, 0f);
            animator.SetBool(currentWeaponAnimationLayer + "Enabled", false);
        }

        currentWeaponAnimationLayer = animationLayer;
        if (currentWeaponAnimationLayer != 0)
        {
            animator.SetLayerWeight(currentWeaponAnimationLayer, 1f);
            animator.SetBool(currentWeaponAnimationLayer + "Enabled", true);
        }
    }
    
    /// <summary>
    /// Effective speed is (AttackSpeed × (1 + weapon amplify) + 100) / 100. For example, a stat of
    /// 20 with an amplify of 0.5 gives 1.3. A positive FIXEDATTACKSPEED overrides it, so 150 gives
    /// 1.5.
    /// </summary>
    private void UpdateAnimatorAttackSpeed()
    {
        float weaponAttackSpeedModifier = 1f;
        if (currentWeapon)
        {
            weaponAttackSpeedModifier += currentWeapon.attackSpeedAmplify;
        }

        float commonAttackSpeed =
            (unitAvatar.GetCustomStat(ECustomStat.AttackSpeed) * weaponAttackSpeedModifier + 100f) / 100f;

        float fixedAttackSpeed = unitAvatar.GetCustomStatUnsafe("FIXEDATTACKSPEED") / 100f;
        if (fixedAttackSpeed > 0f)
        {
            commonAttackSpeed = fixedAttackSpeed;
        }

        animator.SetFloat(AnimHashContainer.Instance.AttachSpeedHash, commonAttackSpeed);
    }
    
    /// <summary>
    /// No weapon modifier and no fixed override apply here, so a SpecialAttackSpeed of 25 gives
    /// 1.25, written to the same animator speed parameter.
    /// </summary>
    private void UpdateAnimatorSpecialAttackSpeed()
    {
        float specialAttackSpeed =
            (unitAvatar.GetCustomStat(ECustomStat.SpecialAttackSpeed) + 100) / 100f;

        animator.SetFloat(AnimHashContainer.Instance.AttachSpeedHash, specialAttackSpeed);
    }

    /// <summary>
    /// A cast is allowed only between swings, and then only if there is no weapon or the weapon's
    /// CanCast is true.
    /// </summary>
    public bool DoCastValidation()
    {
        return currentWeaponSwing == -1 && (currentWeapon == null || currentWeapon.CanCast);
    }

    /// <summary>
    /// The first call sets the duration to time plus PARRYBONUSTIMEPERCENT percent, for example 0.2
    /// with 50 gives 0.3. A repeat call during the window only rewinds the timer to minus the
    /// latency, which extends the window without changing its length.
    /// </summary>
    public void StartParryInvincible(float time)
    {
        if (isServer)
        {
            if (isParryInvincibleApplied == false)
            {
                parryInvincibleTime = time;
                
                int bonus = unitAvatar.GetCustomStatUnsafe("PARRYBONUSTIMEPERCENT");
                float addAmount = parryInvincibleTime * bonus / 100f;
                parryInvincibleTime += addAmount;
                
                isParryInvincibleApplied = true;
                unitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Parry);
            }

            float latency = BratavexNetworkManager.CalculateLatency(this.unitAvatar.connectionToClient);
            parryInvincibleTimer = -latency;
        }
    }

    /// <summary>
    /// The first call sets the duration to time plus FURYINVINCIBLETIME / 10, for example 0.18 with
    /// a stat of 5 gives 0.68. As with parry, a repeat call only rewinds the timer to minus the
    /// latency.
    /// </summary>
    public void StartFuryInvincible(float time)
    {
        if (isServer)
        {
            if (isFuryInvincibleApplied == false)
            {
                float amount = unitAvatar.GetCustomStatUnsafe("FURYINVINCIBLETIME");

                float timeIncrease = amount / 10f;

                furyInvincibleTime = time + timeIncrease;
                isFuryInvincibleApplied = true;
                unitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Counter);
            }

            float latency = BratavexNetworkManager.CalculateLatency(this.unitAvatar.connectionToClient);
            furyInvincibleTimer = -latency;
        }
    }
}
