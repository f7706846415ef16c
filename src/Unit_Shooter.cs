using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A ranged enemy. StartAttack (server) stops it and takes its aim as the shot's target; every
/// client shows a warning line from its fire point to there for attackWarningTime, then the
/// server fires bulletCount bullets of bulletPrefab spread evenly over spreadAngle degrees toward
/// it (a lobbed bullet lands on it) and the unit recovers for attackRecoverTime before it is Idle
/// again. StopAttack, a hit that staggers it, or its death cancels the attack.
/// </summary>
public class Unit_Shooter : UnitAvatar
{
    [Header("Shooter")]
    public GameObject bulletPrefab;
    public Transform firePoint;
    public int bulletCount = 1;
    public float spreadAngle;
    public float attackWarningTime = 0.5f;
    public float attackRecoverTime = 0.5f;

    private readonly Timer attackTimer = new Timer(0f, false);
    private readonly Trigger attackAnimationTrigger = new Trigger();
    private Vector2 attackTarget;
    private UI_AOEWarning_RangeAttackLine attackWarning;

    public bool IsAttacking => attackPhase != EMonsterAttackPhase.None;

    public Vector2 GetFirePos()
    {
        return firePoint ? firePoint.position : transform.position;
    }

    protected override void Update()
    {
        base.Update();
        if (!isServer || !IsAttacking || !attackTimer.Update(Time.deltaTime))
        {
            return;
        }

        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            Fire(attackTarget);
            attackPhase = EMonsterAttackPhase.EndOfAttack;
            attackTimer.time = attackRecoverTime;
            attackTimer.SetTimer();
        }
        else
        {
            StopAttack();
        }
    }

    /// <summary>
    /// The volley: bulletCount bullets from the fire point, the middle one at target.
    /// </summary>
    protected void Fire(Vector2 target)
    {
        Vector2 from = GetFirePos();
        float angle = BratavexUtility.GetAngle(target, from);
        float distance = Vector2.Distance(from, target);
        List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();
        for (int i = 0; i < bulletCount; i++)
        {
            float offset = bulletCount > 1 ? spreadAngle * (i / (bulletCount - 1f) - 0.5f) : 0f;
            Vector2 to = from + BratavexUtility.GetVector2FromAngle(angle + offset) * distance;
            Bullet.Pool.Spawn(bulletPrefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f,
                this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, from, to, sharedTargets);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("IDLE", "MOVE", () => IsAvailableMoveByInput));
        list.Add(new FSMTransitionMetadata("MOVE", "IDLE", () => !IsAvailableMoveByInput));
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", attackAnimationTrigger.IsTriggered));
        list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", attackAnimationTrigger.IsTriggered));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", () => !IsAttacking, true));
        return list;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        StopAttack();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        if (attackWarning && attackWarning.IsSpawned)
        {
            attackWarning.Despawn();
        }
        attackWarning = null;
    }

    public void StartAttack()
    {
        if (IsAttacking || IsDead)
        {
            return;
        }

        attackPhase = EMonsterAttackPhase.Ready;
        CanMove = false;
        steeringSpeed = 0f;
        Stop();
        attackTarget = CurrentLookingPosition;
        attackTimer.time = attackWarningTime;
        attackTimer.SetTimer();
        RpcStartAttack(GetFirePos(), attackTarget);
    }

    [ClientRpc]
    private void RpcStartAttack(Vector2 from, Vector2 to)
    {
        attackAnimationTrigger.SetValue(true);
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            attackWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(from, to, AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }

    public void StopAttack()
    {
        if (IsAttacking)
        {
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
    }
}
