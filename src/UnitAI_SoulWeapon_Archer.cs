/*
 * Moves an archer into view of its target and holds a timed attack. Line of sight is rechecked
 * every 0.166 s. Without sight, or beyond tryAttackMaxDistance, the archer paths in; otherwise it
 * stops. Once the 3 s interval has filled while it can see the target, it starts the attack,
 * stands still for triggerPullingTimer, then stops the attack. Losing the target ends any attack
 * in progress.
 */
using UnityEngine;

public class UnitAI_SoulWeapon_Archer : UnitAI_NewBasic
{
    #region Components
    private Unit_SoulWeapon_Archer archer;
    #endregion

    #region public Timers & Vars
    public Timer tryAttackIntervalTimer = new Timer(3f);
    public Timer triggerPullingTimer = new Timer(1f);
    public float tryAttackMinDistance = 2f;
    public float tryAttackMaxDistance = 6f;
    private Timer raycastTimer = new Timer(0.166f);
    #endregion

    private bool isAttacking = false;
    private bool canAttack = false;
    

    protected override void Awake()
    {
        base.Awake();

        archer = GetComponent<Unit_SoulWeapon_Archer>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if(isAttacking)
        {
            Avatar.Stop();
            if (triggerPullingTimer.Update(Time.deltaTime))
            {
                isAttacking = false;
                archer.StopAttack();
            }
        }
        else
        {
            Vector2 vecToTarget = CurrentTarget.transform.position - transform.position;

            if (raycastTimer.Update(Time.deltaTime))
            {
                if (Physics2D.Raycast(transform.position, vecToTarget.normalized, vecToTarget.magnitude, CombatManager.TileLayerMask))
                {
                    canAttack = false;
                }
                else
                {
                    canAttack = true;
                }
            }

            // The interval timer advances even while the archer walks, so it can fire the moment
            // it regains sight.
            tryAttackIntervalTimer.AddTimer(Time.deltaTime);

            if(canAttack == false || vecToTarget.magnitude > tryAttackMaxDistance)
            {
                if(IsPathAvailable)
                {
                    Vector2 moveVec = CurrentPathNode - transform.position;
                    if (moveVec.magnitude < 0.5f)
                    {
                        // Within 0.5 of a node, the archer advances to the next node and doesn't
                        // move on that frame.
                        MoveNextPathNode();
                    }
                    else Avatar.Move(moveVec);
                }
                else Avatar.Move(vecToTarget);
            }
            else
            {
                Avatar.Stop();
            }

            // Update(0) adds no time, so this fires only when the interval has already filled and
            // the target is visible.
            if (canAttack && tryAttackIntervalTimer.Update(0f))
            {
                isAttacking = true;
                archer.StartAttack();
            }
        }
    }

    protected override void OnLostTarget()
    {
        base.OnLostTarget();

        if(isAttacking)
        {
            isAttacking = false;
            // Stops the attack so the archer doesn't stay mid-attack with no target.
            archer.StopAttack();
        }
    }
}
