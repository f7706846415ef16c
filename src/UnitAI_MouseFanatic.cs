/*
 * Drives the lesser enemy once it has a target. After each attack it stands still until
 * attackDelayTimer passes, then fills tryAttackTimer while keeping about 2.5 to 5 units away. When
 * both pass, it closes to tryAttackRange and attacks, which resets the delay and gives the
 * interval a small random head start. Both timers scale with the avatar's attack-speed bonus.
 */
using UnityEngine;

public class UnitAI_MouseFanatic : UnitAI_NewBasic
{
    public float tryAttackRange = 5.0f;
    
    public Timer tryAttackTimer = new Timer(2.5f);
    public Timer attackDelayTimer = new Timer(1.5f, false, false);
    
    private Unit_MouseFanatic mouse;
    private EApproachMovementType currentMovementType;
    
    /// <summary>
    /// This is read twice per update, so a timer that passes this tick allows an attack on the same
    /// tick.
    /// </summary>
    private bool IsCanAttack => tryAttackTimer.Check() && attackDelayTimer.Check();

    protected override void Awake()
    {
        base.Awake();
        mouse = GetComponent<Unit_MouseFanatic>();
        // A random head start of 0 to 0.7 keeps several of these enemies from attacking in step.
        tryAttackTimer.Ratio = Random.Range(0.0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        Vector2 diff = CurrentTarget.transform.position - transform.position;
        var distance = diff.magnitude;

        // 공격 속도 증가 로직
        var ratio = (100f + (float) Avatar.GetBonusAttackSpeed()) / 100f;
        
        // The delay fills first and the interval only after it, each by delta time times ratio; a
        // bonus of 20 gives 1.2.
        if (!IsCanAttack)
        {
            if (!attackDelayTimer.Check())
            {
                attackDelayTimer.AddTimer(Time.deltaTime * ratio);
            }
            else
            {
                tryAttackTimer.AddTimer(Time.deltaTime * ratio);
            }
        }
        
        if (IsCanAttack)
        {
            if (currentMovementType == EApproachMovementType.None)
            {
                if (distance > tryAttackRange)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                // A retreat is dropped as soon as an attack is possible.
                currentMovementType = EApproachMovementType.None;
            }
            
            if (distance <= tryAttackRange)
            {
                mouse.StartAttack();
                tryAttackTimer.Update(0);
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                // The delay is emptied and the interval gets a random 0 to 0.3 head start.
                attackDelayTimer.Ratio = 0f;
            }
        }
        else
        {
            if (!attackDelayTimer.Check())
            {
                // The enemy stands still for as long as the delay runs.
                currentMovementType = EApproachMovementType.None;
            }
            else if (currentMovementType == EApproachMovementType.None)
            {
                // Retreat stops at 3.5 units and approach stops at 2.
                if (distance < 2.5f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distance > 5.0f)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {
                if (distance <= 2.0f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (distance >= 3.5f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }
        
        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-diff);
                break;
            case EApproachMovementType.Closer:
                // Near a path node (under 0.5 units) the enemy steps to the next node without
                // moving; with no path it heads straight at the target.
                if (IsPathAvailable)
                {
                    Vector2 pathDistance = CurrentPathNode - transform.position;
                    if (pathDistance.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(pathDistance);
                    }
                }
                else
                {
                    Avatar.Move(diff);
                }
                break;
        }
    }
}
