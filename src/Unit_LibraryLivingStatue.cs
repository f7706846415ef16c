/*
 * A single timer carries the statue's attack through two stages on the server: the warning, then
 * the attack move, which ends in the slam. Both the slam and CancelCurrentAction end through
 * EndAttack, which undoes the speed boost and raises onEndAttack.
 */
using System;
using Mirror;
using UnityEngine;

/// <summary>
/// A statue of the library that stands still until Activate wakes it. SetAttackState(true) (server)
/// starts its attack when none runs: a warning around it for attackWarningTime, then an attack
/// move of attackMoveTime at attackMoveSpeedMultiplier (IsAttackMove, its AI chasing the target),
/// then a slam of fireData where it stands; onEndAttack tells the end.
/// </summary>
public class Unit_LibraryLivingStatue : UnitAvatar
{
    [Header("Living Statue")]
    public NewWeaponFireData fireData;
    public float attackWarningTime = 0.6f;
    public float attackMoveTime = 1f;
    public float attackMoveSpeedMultiplier = 1.5f;

    public Action onEndAttack;

    /// <summary>
    /// The one timer serves both stages, so each stage sets its time before SetTimer.
    /// </summary>
    private readonly Timer attackTimer = new Timer(0f, false);
    private bool isActivated;
    private bool isAttacking;

    public bool IsAttackMove { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // The statue stays rooted until Activate sets CanMove.
        CanMove = false;
    }

    protected override void Update()
    {
        base.Update();
        if (!isServer || !isAttacking || !attackTimer.Update(Time.deltaTime))
        {
            return;
        }

        // The first expiry ends the warning and starts the move; the next expiry ends the move
        // with the slam.
        if (!IsAttackMove)
        {
            IsAttackMove = true;
            // The boost is added to the current multiplier and subtracted again in EndAttack, so a
            // multiplier of 1 becomes 2.5 and then returns to 1.
            NetworkmoveSpeedMultiplier = moveSpeedMultiplier + attackMoveSpeedMultiplier;
            attackTimer.time = attackMoveTime;
            attackTimer.SetTimer();
        }
        else
        {
            if (fireData)
            {
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, transform.position);
            }
            EndAttack();
        }
    }

    public void Activate()
    {
        if (!isActivated)
        {
            isActivated = true;
            CanMove = true;
        }
    }

    public void SetAttackState(bool attack)
    {
        // Calls with false are ignored, as are calls during an attack, once dead, or before
        // activation.
        if (!attack || isAttacking || IsDead || !isActivated)
        {
            return;
        }

        isAttacking = true;
        attackPhase = EMonsterAttackPhase.Ready;
        attackTimer.time = attackWarningTime;
        attackTimer.SetTimer();
        RpcAttackWarning();
    }

    [ClientRpc]
    private void RpcAttackWarning()
    {
        if (fireData && (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this)))
        {
            AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, fireData.GetProjectileSize(), 0f, attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        EndAttack();
    }

    private void EndAttack()
    {
        // A second call does nothing, so cancelling an idle statue neither lowers its speed nor
        // raises onEndAttack.
        if (!isAttacking)
        {
            return;
        }
        // A cancel during the warning has no boost to undo.
        if (IsAttackMove)
        {
            IsAttackMove = false;
            NetworkmoveSpeedMultiplier = moveSpeedMultiplier - attackMoveSpeedMultiplier;
        }
        isAttacking = false;
        attackPhase = EMonsterAttackPhase.None;
        onEndAttack?.Invoke();
    }
}
