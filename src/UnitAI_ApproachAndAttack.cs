using UnityEngine;

/// <summary>
/// The AI of a unit that walks along its path to within tryAttackRange of its target, then stands
/// and starts its attack (StartAttack) each time its attack-speed-scaled timer fills; while the
/// attack plays (IsAttacking) it does what WhileAttacking says, by default standing still.
/// </summary>
public abstract class UnitAI_ApproachAndAttack : UnitAI_NewBasic
{
    public float tryAttackRange = 2f;
    public Timer tryAttackTimer = new Timer(3f);

    protected abstract bool IsAttacking { get; }

    protected abstract void StartAttack();

    /// <summary>Starts one of the unit's attacks, drawn at random.</summary>
    protected static void StartOneOf(params System.Action[] attacks)
    {
        attacks[Random.Range(0, attacks.Length)]();
    }

    protected virtual void WhileAttacking(Vector2 toTarget)
    {
        Avatar.Stop();
    }

    protected override void Awake()
    {
        base.Awake();
        // A random start keeps units spawned together from attacking in step.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        Vector2 toTarget = CurrentTarget.transform.position - transform.position;
        if (IsAttacking)
        {
            WhileAttacking(toTarget);
            return;
        }

        if (toTarget.magnitude > tryAttackRange)
        {
            if (!IsPathAvailable)
            {
                Avatar.Move(toTarget);
            }
            else if (((Vector2)(CurrentPathNode - transform.position)).magnitude < 0.5f)
            {
                MoveNextPathNode();
            }
            else
            {
                Avatar.Move(CurrentPathNode - transform.position);
            }
            return;
        }

        Avatar.Stop();
        if (tryAttackTimer.Update(Time.deltaTime * (100 + Avatar.GetBonusAttackSpeed()) / 100f))
        {
            tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
            StartAttack();
        }
    }
}
