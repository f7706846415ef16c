using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the enemies that telegraph one attack at a time share (Unit_Soldier, Unit_Shooter):
/// BeginAttack stops the unit and sets attackTimer to attackWarningTime while its attackWarning
/// shows, the kind runs its phases on attackTimer, and StopAttack frees it again. A hit that
/// staggers it, or its death, cancels the attack and takes the warning down.
/// </summary>
public abstract class Unit_TelegraphedAttacker : UnitAvatar
{
    public float attackWarningTime = 0.5f;
    public float attackRecoverTime = 0.5f;

    protected readonly Timer attackTimer = new Timer(0f, false);
    protected readonly Trigger attackAnimationTrigger = new Trigger();
    protected UI_AOEWarning attackWarning;

    public virtual bool IsAttacking => attackPhase != EMonsterAttackPhase.None;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
        list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => !IsAttacking), true));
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

    protected bool BeginAttack()
    {
        if (IsAttacking || IsDead)
        {
            return false;
        }

        attackPhase = EMonsterAttackPhase.Ready;
        CanMove = false;
        steeringSpeed = 0f;
        Stop();
        attackTimer.time = attackWarningTime;
        attackTimer.SetTimer();
        return true;
    }

    public virtual void StopAttack()
    {
        if (IsAttacking)
        {
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
    }
}
