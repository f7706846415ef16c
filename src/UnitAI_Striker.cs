/*
 * Paths the striker toward its target until it is within tryAttackRange, then stops and starts an
 * attack once the timer is full, pressing forward while the attack plays. The timer advances every
 * found-enemy frame regardless of distance, with no attack-speed scaling.
 */
using UnityEngine;

public class UnitAI_Striker : UnitAI_NewBasic
{
    private Unit_Striker striker;

    #region public Timers & Vars
    public float tryAttackRange = 2f;
    public Timer tryAttackTimer = new Timer(3f);
    #endregion

    protected override void Awake()
    {
        base.Awake();

        striker = GetComponent<Unit_Striker>();
        // A random start ratio staggers strikers that spawn together.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        tryAttackTimer.AddTimer(Time.deltaTime);

        Vector2 vecToTarget = CurrentTarget.transform.position - transform.position;

        if (vecToTarget.magnitude > tryAttackRange)
        {
            if (IsPathAvailable)
            { 
                // Casting to Vector2 drops the z difference from the 0.5 arrival check.
                Vector2 moveVec = (Vector2)CurrentPathNode - (Vector2)transform.position;
                if (moveVec.magnitude < 0.5f)
                {
                    MoveNextPathNode();
                }
                else Avatar.Move(moveVec);
            }
            else Avatar.Move(vecToTarget);
        }
        else
        {
            if(striker.IsAttacking)
            {
                // While attacking, the striker keeps moving toward the target instead of stopping.
                Avatar.Move(vecToTarget);
            }
            else
            {
                Avatar.Stop();
                if (tryAttackTimer.Update(0))
                {
                    // After each attack, a random 0 to 0.3 start shortens the next wait unevenly.
                    tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                    striker.StartAttack();
                }
            }
        }
    }
}
