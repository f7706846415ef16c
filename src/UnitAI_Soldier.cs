/*
 * Keeps a soldier at fighting distance and triggers its attack. A movement state of none, closer
 * or farther switches with hysteresis: each state has separate thresholds to enter and leave it.
 * An idle set of thresholds applies while the attack timer fills, and an attack set once it is
 * full. When the target is inside attack range and the timer is full, the soldier attacks, then
 * stands still for a short random wait before the state logic resumes. UnitAI_Salon derives from
 * this class, and the protected soldier field is shared with subclasses.
 */
using UnityEngine;

public class UnitAI_Soldier : UnitAI_NewBasic
{
    #region Components
    protected Unit_Soldier soldier;
    #endregion

    #region public Timers & Vars
    public Timer tryAttackTimer = new Timer(3f);
    /// <summary>
    /// Post-attack pause, whose length is rerolled on every attack.
    /// </summary>
    private Timer waitingTimer = new Timer(1f);

    #region Distances

    [Header ("Waiting After Attack")]
    private bool isWatingAfterAttack = false;

    [Header("Distance")]
    public bool gizmosDrawForAttack;
    /// <summary>
    /// Idle thresholds: the soldier starts backing off under 0.66 and stops at 2.2, and starts
    /// approaching beyond 6 and stops at 4. The gaps between the enter and leave distances keep it
    /// from flickering at a single boundary.
    /// </summary>
    public float distanceNoneToFartherForIdle = 0.66f;
    public float distanceFartherToNoneForIdle = 2.2f;
    public float distanceNoneToCloserForIdle = 6f;
    public float distanceCloserToNoneForIdle = 4f;
    /// <summary>
    /// Attack thresholds, used once the timer is full: the soldier backs off only under 0.1 until
    /// it reaches 1.5, and otherwise approaches until it is within 1.5.
    /// </summary>
    public float distanceNoneToFartherForAttack = 0.1f;
    public float distanceFartherToNoneForAttack = 1.5f;
    public float distanceNoneToCloserForAttack = 2f;
    public float distanceCloserToNoneForAttack = 1.5f;
    private EApproachMovementType currentMovementType = EApproachMovementType.None;

    /// <summary>
    /// Draws the back-off pair in yellow and the approach pair in white, choosing the attack or
    /// idle set by gizmosDrawForAttack.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        if (gizmosDrawForAttack)
        {
            Gizmos.DrawWireSphere(transform.position, distanceFartherToNoneForAttack);
            Gizmos.DrawWireSphere(transform.position, distanceNoneToFartherForAttack);
        }
        else
        {
            Gizmos.DrawWireSphere(transform.position, distanceFartherToNoneForIdle);
            Gizmos.DrawWireSphere(transform.position, distanceNoneToFartherForIdle);
        }
        Gizmos.color = Color.white;
        if (gizmosDrawForAttack)
        {
            Gizmos.DrawWireSphere(transform.position, distanceNoneToCloserForAttack);
            Gizmos.DrawWireSphere(transform.position, distanceCloserToNoneForAttack);
        }
        else
        {
            Gizmos.DrawWireSphere(transform.position, distanceNoneToCloserForIdle);
            Gizmos.DrawWireSphere(transform.position, distanceCloserToNoneForIdle);
        }
    }
    #endregion

    #endregion

    protected override void Awake()
    {
        base.Awake();

        soldier = GetComponent<Unit_Soldier>();
        // Each soldier gets its own interval, 1.5 to 3.75 s from the 3 s default, and a random
        // start so that a group doesn't attack in step.
        tryAttackTimer.time *= Random.Range(0.5f, 1.25f);
        tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);

        waitingTimer.time = Random.Range(0.3f, 0.5f);
        waitingTimer.SetTimer(0);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Movement is driven only while the unit is idle; other states are left to the unit.
        if (soldier.CurrentState != USSoldierState.Idle) return;

        Vector2 distance = CurrentTarget.transform.position - transform.position;
        float distToTarget = distance.magnitude;

        if(isWatingAfterAttack)
        {
            currentMovementType = EApproachMovementType.None;
            if(waitingTimer.Update(Time.deltaTime)) isWatingAfterAttack = false;
        }
        else
        {
            float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
            tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);
            if(currentMovementType == EApproachMovementType.None)
            {
                // While the timer fills, a target between 0.66 and 6 leaves the soldier standing
                // still.
                if(tryAttackTimer.Check() == false)
                {
                    if (distToTarget < distanceNoneToFartherForIdle)
                    {
                        // Prevent being too close
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distToTarget > distanceNoneToCloserForIdle)
                    {
                        // Approach target
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else
                {
                    // With the timer full, any distance of 0.1 or more sets Closer.
                    if (distToTarget < distanceNoneToFartherForAttack)
                    {
                        // Prevent being too close
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else
                    {
                        // Approach target
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
            }
            else if(currentMovementType == EApproachMovementType.Closer)
            {
                if(tryAttackTimer.Check() == false)
                {
                    if(distToTarget <= distanceCloserToNoneForIdle)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distToTarget <= distanceCloserToNoneForAttack)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
            else if(currentMovementType == EApproachMovementType.Farther)
            {
                if(tryAttackTimer.Check() == false)
                {
                    if(distToTarget >= distanceFartherToNoneForIdle)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if(distToTarget >= distanceFartherToNoneForAttack)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
        }
        
        // Attack range is distanceCloserToNoneForAttack. Update(0) adds no time, so the attack
        // fires only once the scaled accumulation has filled the timer.
        if(distToTarget < distanceCloserToNoneForAttack)
        {
            if(tryAttackTimer.Update(0f))
            {
                isWatingAfterAttack = true;
                // Waits 0.25 to 0.4 s, overriding the 0.3 to 0.5 s range from Awake.
                waitingTimer.time = Random.Range(0.25f, 0.4f);
                waitingTimer.SetTimer(0f);
                soldier.StartAttack();
            }
        }
        switch(currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                // Moves straight away from the target, without pathing.
                Avatar.Move(-distance);
                break;
            case EApproachMovementType.Closer:
                if(IsPathAvailable)
                {
                    Vector2 moveVec = CurrentPathNode - transform.position;
                    if(moveVec.magnitude < 0.5f)
                    {
                        // Within 0.5 of a node, the soldier advances to the next node and doesn't
                        // move on that frame.
                        MoveNextPathNode();
                    }
                    else Avatar.Move(moveVec);
                }
                else Avatar.Move(distance);
                break;
        }
    }
}
