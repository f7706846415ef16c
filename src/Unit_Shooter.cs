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
public class Unit_Shooter : Unit_TelegraphedAttacker
{
    [Header("Shooter")]
    public GameObject bulletPrefab;
    public Transform firePoint;
    public int bulletCount = 1;
    public float spreadAngle;

    private Vector2 attackTarget;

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

    public void StartAttack()
    {
        if (!BeginAttack())
        {
            return;
        }

        attackTarget = CurrentLookingPosition;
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
}
