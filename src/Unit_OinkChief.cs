/*
 * Runs a networked boss that aims its shoulder at its look position and, on the server, starts
 * either a melee swing or a charging spin attack. BasicAttack and SpinAttack run only on the
 * server: they claim actionState, lock movement and send the aim angle to every client by
 * ClientRpc. The Rpc sets an animation trigger and shows a warning line, and animation events then
 * spawn and despawn the damaging projectile. EndAttackAnimation or CancelCurrentAction releases
 * the movement lock that matches actionState. The spinAttackCollision SyncVar makes every client
 * leave after-images, while only the server moves the body.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_OinkChief : UnitAvatar
{
    public enum EActionState
    {
        None,
        BasicAttack,
        SpinAttack
    }
    /// <summary>
    /// Only one action can run at a time, because both attack entry points return unless this is
    /// None. End and cancel read it to choose which movement lock to release, so it must still hold
    /// the old value when they check it.
    /// </summary>
    [SyncVar] public EActionState actionState = EActionState.None;
    /// <summary>
    /// Set by the server for the damaging part of a spin. Because it is synced, Update on every
    /// client leaves after-images while the server alone moves the body.
    /// </summary>
    [SyncVar] public bool spinAttackCollision;


    /// <summary>
    /// Cleared before each spin swing and passed to CreateAttack, so each swing starts with an
    /// empty list.
    /// </summary>
    List<CombatBehaviour> spinAttackSharedTarget = new List<CombatBehaviour>();
    [Header("BasicAttack")]
    public WeaponShoulder shoulder;
    public NewWeaponFireData basicAttackFireData;
    ProjectileBase swing;
    UI_AOEWarning_MeleeAttackLine attackWarningObject;

    [Header("Weapon Spin")]
    public NewWeaponFireData spinAttackFireData;
    public float spinAttackMovementSpeed = 15;
    public GameObject spinSwingFxPrefab;
    SpriteFx spinSwingFxObject;
    public Transform spinSwingFxPosition;

    Vector3 spinAttackDirection;
    Timer spinTrailFxTimer = new Timer(0.02f);

    Trigger basicAttackTrigger = new Trigger();
    Trigger spinAttackTrigger = new Trigger();

    /// <summary>
    /// The aim angle is cast to short, so fractions are dropped (37.8 becomes 37). It is also
    /// passed as an Rpc argument, so clients draw the warning with the same value.
    /// </summary>
    [SyncVar] public short attackAngle;


    #region MonoBehaviour

    protected override void Update()
    {
        base.Update();

        // 본체
        // :: 어그로 디렉션에 따른 조준지점 방향 설정
        if (shoulder)
        {
            // Runs on every instance each frame, so the shoulder keeps tracking the look position
            // even during an attack.
            var angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }

        if (spinAttackCollision)
        {
            // After-images spawn only on frames where the 0.02 s timer's Update returns true, not
            // on every frame.
            if (spinTrailFxTimer.Update(Time.deltaTime))
            {
                // 잔상 남기기
                SilhouetteFx.Pool.Spawn(transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
            }
            // Only the server moves the body, because spinAttackDirection is set only on the
            // server. For example, 15 units/s over a 0.016 s frame moves the body 0.24 units.
            if (isServer)
            {
                // 전진하기
                TopdownRigidbody.RequestMove(spinAttackMovementSpeed * Time.deltaTime * spinAttackDirection);
            }
        }
    }

    #endregion


    #region Animation

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();


        // : 이동 기반
        // 정지상태 -> 이동
        list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            // Moving and idle switch only on IsAvailableMoveByInput, which the attacks change by
            // locking movement.
            return IsAvailableMoveByInput;
        }), false));

        // 이동상태 -> 정지
        list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));



        // : 기본공격
        // "정지상태" -> "기본공격"
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            // The triggers are set true by the attack Rpcs on each client, and
            // OnRpcCancelCurrentAction resets them.
            return basicAttackTrigger.IsTriggered();
        }), false));
        // "이동상태" -> "기본공격"
        list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return basicAttackTrigger.IsTriggered();
        }), false));
        // "기본공격" -> "정지상태"
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            // The exit criteria always pass, so leaving ATTACK depends on the final flag, which is
            // true here and false on the entry transitions.
            return true;
        }), true));



        // : 회전공격
        // "정지상태" -> "회전공격"
        list.Add(new FSMTransitionMetadata("IDLE", "SPINATTACK", new FSMTransitionCriteria(() =>
        {
            return spinAttackTrigger.IsTriggered();
        }), false));
        // "이동상태" -> "회전공격"
        list.Add(new FSMTransitionMetadata("MOVE", "SPINATTACK", new FSMTransitionCriteria(() =>
        {
            return spinAttackTrigger.IsTriggered();
        }), false));
        // "회전공격" -> "정지상태"
        list.Add(new FSMTransitionMetadata("SPINATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));

        return list;
    }

    #endregion


    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // This undoes the lock that the matching entry point set: a basic attack cleared CanMove,
        // while a spin raised the blockMoveByInput counter. The counter is released only while
        // actionState still names the spin, so end and cancel cannot both release it.
        if (actionState == EActionState.BasicAttack)
        {
            CanMove = true;

            steeringSpeed = 1.0f;
        }
        else if (actionState == EActionState.SpinAttack)
        {
            blockMoveByInput--;

            steeringSpeed = 1.0f;
        }

        // Clearing the synced flag stops the server's forward movement and the after-images on
        // every client.
        spinAttackCollision = false;

        actionState = EActionState.None;
    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Resetting the triggers keeps a pending attack animation from starting after a cancel.
        basicAttackTrigger.SetValue(false);
        spinAttackTrigger.SetValue(false);
        // swing is assigned only on the server, so on clients this check normally finds nothing to
        // despawn.
        if (swing)
        {
            swing.Despawn();
            swing = null;
        }
        if (spinSwingFxObject)
        {
            spinSwingFxObject.Despawn();
            spinSwingFxObject = null;
        }


        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
    }


    #region 기본공격
    /// <summary>
    /// 공격 타이밍: 시전준비 몽타주에서 시점조절
    /// 공격 중: 시전대기 몽타주에서 명령대기 상태로 활성화 됨.
    /// </summary>
    public void BasicAttack()
    {
        if (!isServer)
            return;


        // 공격입력이 가능한 상황인지 검증한다.
        if (actionState != EActionState.None)
            return;
        actionState = EActionState.BasicAttack;
        CanMove = false;
        // A steering speed of 0 stops the boss turning while it winds up, and EndAttackAnimation
        // or a cancel restores it to 1.
        steeringSpeed = 0;
        // 조준 방향 설정
        attackAngle = (short)BratavexUtility.GetAngle(CurrentLookingPosition, shoulder.swingPoint.position);


        RpcBasicAttack(attackAngle);
    }
    [ClientRpc]
    void RpcBasicAttack(short attackAngle)
    {
        basicAttackTrigger.SetValue(true);

        // Any older warning is removed first, so a client never shows two warning lines.
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }



        // The warning starts as long as the dash distance, and the projectile's width and half its
        // length are then added. For example, a dash of 2 with a projectile of (1, 3) gives a
        // warning of (1, 3.5).
        Vector2 effectSize = new Vector2(0, basicAttackFireData.CalculateAttackDashDistance());
        Vector2 swingDirection = BratavexUtility.GetVector2FromAngle(attackAngle);

        // With no CombatManager the warning is always shown; otherwise the manager decides.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float projectileAngle = BratavexUtility.GetAngleFromVector(swingDirection);

            var projectileSize = basicAttackFireData.GetProjectileSize(projectileAngle);
            effectSize.x += projectileSize.x;
            effectSize.y += projectileSize.y * 0.5f;

            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(shoulder.swingPoint.position, effectSize, projectileAngle, 0.5f, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
    /// <summary>
    /// Animation. 타이밍
    /// </summary>
    public void BeginBasicAttackSwingAnimation()
    {
        // This runs before the server check, so every client removes its warning once the swing
        // begins.
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (!isServer)
            return;


        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        // The direction comes from the stored attackAngle, but the reach is measured to the
        // current look position. The strike therefore keeps its announced direction even if the
        // target has moved.
        Vector2 swingDirection = BratavexUtility.GetVector2FromAngle(attackAngle);

        // 찌르기 구현
        var distance = CurrentLookingPosition - (Vector2)shoulder.swingPoint.position;
        Vector3 originPosition = shoulder.swingPoint.position;
        Vector3 endPosition = originPosition + (Vector3)swingDirection * distance.magnitude;

        // The callback stores the spawned projectile in swing, so the end events and a cancel can
        // despawn it.
        basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
            this, originPosition, endPosition, 0.3f,
            (idx, obj) => swing = obj);
    }
    /// <summary>
    /// Animation
    /// </summary>
    public void EndBasicAttackSwingAnimation()
    {
        if (!isServer)
            return;

        // 공격 콜리젼 비활성화
        if (swing)
        {
            swing.Despawn();
            swing = null;
        }
    }
    /// <summary>
    /// Animation
    /// </summary>
    public void EndAttackAnimation()
    {
        // Both attacks finish through this animation event, which releases the lock that matches
        // actionState before resetting it.
        if (!isServer)
            return;




        if (actionState == EActionState.BasicAttack)
        {
            CanMove = true;

            steeringSpeed = 1.0f;
        }
        else if (actionState == EActionState.SpinAttack)
        {
            blockMoveByInput--;

            steeringSpeed = 1.0f;
        }

        actionState = EActionState.None;
        spinAttackCollision = false;

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }
    }
    #endregion



    #region 회전공격

    public void SpinAttack()
    {
        if (!isServer)
            return;



        // 공격입력이 가능한 상황인지 검증한다.
        if (actionState != EActionState.None)
            return;
        actionState = EActionState.SpinAttack;
        // This is a counter, so it must be released exactly once, through EndAttackAnimation or
        // CancelCurrentAction.
        blockMoveByInput++;
        // 시전중 감속
        steeringSpeed = 0;
        // 조준 방향 설정
        attackAngle = (short)BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);


        RpcSpinAttack(attackAngle);
    }
    [ClientRpc]
    void RpcSpinAttack(short attackAngle)
    {
        spinAttackTrigger.SetValue(true);

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }


        // The spin warning's base length is the distance covered in a quarter second at spin
        // speed, so the default 15 gives 3.75 units before the projectile size is added.
        Vector2 effectSize = new Vector2(0, spinAttackMovementSpeed * 0.25f);
        Vector2 swingDirection = BratavexUtility.GetVector2FromAngle(attackAngle);

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float projectileAngle = BratavexUtility.GetAngleFromVector(swingDirection);

            var projectileSize = spinAttackFireData.GetProjectileSize(projectileAngle);
            effectSize.x += projectileSize.x;
            effectSize.y += projectileSize.y * 0.5f;

            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, effectSize, projectileAngle, 1.0f, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public void BeginSpinAttackSwingAnimation()
    {
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (!isServer)
            return;

        // Any earlier spin effect is removed on every client before a new one is made, so no
        // effect is left unreferenced.
        RpcDespawnSwingFx();


        // 회전 평타 공격중이 아니라면 피해를 주지 않도록 한다.
        if (actionState != EActionState.SpinAttack)
            return;


        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        spinAttackSharedTarget.Clear();

        // Update reads this each frame while spinAttackCollision is true to push the body forward.
        spinAttackDirection = BratavexUtility.GetVector2FromAngle(attackAngle);
        // 찌르기 구현
        var distance = CurrentLookingPosition - (Vector2)transform.position;
        Vector3 originPosition = transform.position;
        Vector3 endPosition = originPosition + spinAttackDirection * distance.magnitude;

        spinAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
            this, originPosition, endPosition, 0f,
            (idx, obj) => swing = obj,
            spinAttackSharedTarget);


        // This flag starts the charge and the trails; it must be set after spinAttackDirection so
        // that the first move uses the new direction.
        spinAttackCollision = true;

        RpcCreateSwingFx();
    }
    /// <summary>
    /// Animation
    /// </summary>
    public void EndSpinAttackSwingAnimation()
    {
        if (!isServer)
            return;

        RpcDespawnSwingFx();

        // 공격 콜리젼 비활성화
        if (swing)
        {
            swing.Despawn();
            swing = null;
        }


        // Clearing the flag stops the charge, but actionState stays SpinAttack until
        // EndAttackAnimation runs.
        spinAttackCollision = false;
    }

    [ClientRpc]
    void RpcCreateSwingFx()
    {
        if (spinSwingFxPrefab)
        {
            spinSwingFxObject = SpriteFx.Pool.Spawn(spinSwingFxPrefab, spinSwingFxPosition.position, null);
            // The effect is parented to its anchor so it follows the body while it charges; with
            // no prefab set, no effect is shown.
            spinSwingFxObject.SetParent(spinSwingFxPosition);
        }
    }
    [ClientRpc]
    void RpcDespawnSwingFx()
    {
        if (spinSwingFxObject)
        {
            spinSwingFxObject.Despawn();
            spinSwingFxObject = null;
        }
    }
    #endregion
}
