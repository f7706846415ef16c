using UnityEngine;

/// <summary>
/// Drives a fanatic tongue demon: it walks along its path to within tryAttackRange of its target and starts its spin each time its attack-speed-scaled timer fills; while spinning it keeps walking at its target.
/// </summary>
public class UnitAI_FanaticTongueDemon : UnitAI_NewBasic
{
    public float tryAttackRange = 2f;
    public Timer tryAttackTimer = new Timer(3f);

    private Unit_FanaticTongueDemon tongueDemon;

    protected override void Awake()
    {
        base.Awake();
        tongueDemon = GetComponent<Unit_FanaticTongueDemon>();
        // A random start keeps units spawned together from attacking in step.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        Vector2 toTarget = CurrentTarget.transform.position - transform.position;
        if (tongueDemon.IsAttacking)
        {
            if (tongueDemon.IsTurnOnAttackMove)
            {
                Avatar.Move(toTarget);
            }
            else
            {
                Avatar.Stop();
            }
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
            tongueDemon.StartAttack();
        }
    }
}
