/*
 * Drives a melee enemy that waits, keeps within a distance band from its target, and closes in to
 * strike when its attack timer is ready. Two timers that scale with attack speed decide the state.
 * moveDelayTimer holds the unit still after spawning and after each attack, and tryAttackTimer
 * decides whether the unit keeps a wide or a tight distance band. Each movement state has its own
 * exit distance, which differs from its entry distance, so the unit does not flip between moving
 * and stopping at a single boundary. With no path, it moves straight at the target.
 */
using UnityEngine;

public class UnitAI_LizardSkeleton : UnitAI_NewBasic
{
    public Timer tryAttackTimer = new Timer(3);
    Timer moveDelayTimer = new Timer(1, false);
    
    private Unit_LizardSkeleton attackable;

    private EApproachMovementType currentMovementType = EApproachMovementType.None;

    public override bool Weaved() { return true;}

    protected override void Awake()
    {
        base.Awake();

        attackable = GetComponent<Unit_LizardSkeleton>();
        if (attackable != null)
        {
            attackable.OnGuardSucceeded += HandleGuardSucceeded;
        }
        
        // Stretches the three-second interval to between 1.5 and 3.75 seconds and starts it
        // part-way through, so units spawned together do not attack in step.
        tryAttackTimer.time *= Random.Range(0.5f, 1.25f);
        tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);
        
        moveDelayTimer.time = Random.Range(0.5f, 3f);
        moveDelayTimer.Ratio = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (attackable != null)
        {
            // Removes the handler added in Awake.
            attackable.OnGuardSucceeded -= HandleGuardSucceeded;
        }
    }

    void HandleGuardSucceeded(DamageInstance damage, bool isPerfectGuard)
    {
        
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The bonus is a percentage. A bonus of 25 gives 1.25, so both timers fill 25 percent
        // faster.
        var attackSpeedMultiplier = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);

        Vector2 direction = CurrentTarget.transform.position - transform.position;
        var distance = direction.magnitude;

        if (moveDelayTimer.Check() == false)
        {
            currentMovementType = EApproachMovementType.None;
            // The move delay only counts down while the unit is not attacking, so the pause after
            // an attack starts when the attack ends.
            if (attackable.IsAttacking == false)
            {
                moveDelayTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
            }
        }
        else
        {
            if (currentMovementType == EApproachMovementType.None)
            {
                // When no attack is ready, the unit keeps between 0.66 and 6 units from its
                // target. When one is ready, it keeps between 0.1 and 2 units.
                if (tryAttackTimer.Check() == false)
                {
                    if (distance < 0.66f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distance > 6f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else
                {
                    if (distance < 0.1f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distance > 2f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {
                // Once moving closer, it stops at 4 units if no attack is ready, or at 1.5 units
                // if one is. For example, a target first seen at 7 units is approached to 4 units.
                if (tryAttackTimer.Check() == false)
                {
                    if (distance <= 4f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }    
                }
                else
                {
                    if (distance <= 1.5f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }    
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                // Backing away ends at 2.2 units if no attack is ready, or at 1.5 units if one is.
                // Both values are above the entry distances of 0.66 and 0.1.
                if (tryAttackTimer.Check() == false)
                {
                    if (distance >= 2.2f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distance >= 1.5f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
        }
        
        if (distance < 2f)
        {
            // Update(0) only tests readiness without adding time, because the timer already
            // advanced above.
            if (tryAttackTimer.Update(0))
            {
                // After an attack, the unit stands still for 0.5 to 1.5 seconds. The attack timer
                // then restarts at up to 30 percent of its interval.
                moveDelayTimer.time = Random.Range(0.5f, 1.5f);
                moveDelayTimer.Ratio = 0;
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
            
                attackable.StartAttack();
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
            {
                Avatar.Stop();
                break;
            }
            case EApproachMovementType.Farther:
            {
                Avatar.Move(-direction);
                break;
            }
            case EApproachMovementType.Closer:
            {
                // Follows the path node by node and skips to the next node within 0.5 units of the
                // current one. In a frame that skips a node, no move is issued.
                if (IsPathAvailable)
                {
                    Vector2 moveDirection = (CurrentPathNode - transform.position);
                    if (moveDirection.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(moveDirection);
                    }
                }
                else
                {
                    Avatar.Move(direction);
                }
                break;
            }
        }
    }
}
