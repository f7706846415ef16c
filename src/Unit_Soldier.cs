using Mirror;
using UnityEngine;

/// <summary>
/// A melee soldier. StartAttack (server) stops it and turns it to its aim; every client shows a
/// warning strip that way for attackWarningTime, then the server swings fireData (dashing along
/// the aim with its hitbox when the fire data has a dash: a charge) and the soldier recovers for
/// attackRecoverTime before it is Idle again. A hit that staggers it, or its death, cancels the attack.
/// </summary>
public class Unit_Soldier : Unit_TelegraphedAttacker
{
    [Header("Soldier")]
    public NewWeaponFireData fireData;

    private Vector2 attackDir;

    public USSoldierState CurrentState { get; private set; }
    public override bool IsAttacking => CurrentState != USSoldierState.Idle;

    protected override void Update()
    {
        base.Update();
        if (!isServer || CurrentState == USSoldierState.Idle || !attackTimer.Update(Time.deltaTime))
        {
            return;
        }

        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            bool charge = fireData && fireData.attackDashTime > 0f;
            if (fireData)
            {
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                    transform.position, transform.position + (Vector3)attackDir * 3f, TopdownActor ? TopdownActor.CenterYPos : 0f);
            }
            if (charge)
            {
                SetAttackDash(attackDir * fireData.attackDashSpeed, EAttackDashCurveType.Deceleration, fireData.attackDashTime);
            }
            attackPhase = charge ? EMonsterAttackPhase.Fire : EMonsterAttackPhase.EndOfAttack;
            attackTimer.time = charge ? fireData.attackDashTime : attackRecoverTime;
            attackTimer.SetTimer();
        }
        else if (attackPhase == EMonsterAttackPhase.Fire)
        {
            attackPhase = EMonsterAttackPhase.EndOfAttack;
            attackTimer.time = attackRecoverTime;
            attackTimer.SetTimer();
        }
        else
        {
            StopAttack();
        }
    }

    public void StartAttack()
    {
        if (!BeginAttack())
        {
            return;
        }

        CurrentState = USSoldierState.Attack;
        attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized;
        RpcStartAttack(attackDir);
    }

    [ClientRpc]
    private void RpcStartAttack(Vector2 direction)
    {
        attackAnimationTrigger.SetValue(true);
        if (fireData && (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this)))
        {
            float angle = BratavexUtility.GetAngleFromVector(direction);
            Vector2 size = fireData.GetProjectileSize(angle);
            attackWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, new Vector2(size.x, fireData.CalculateAttackDashDistance() + size.y),
                angle, attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public override void StopAttack()
    {
        base.StopAttack();
        CurrentState = USSoldierState.Idle;
    }
}
