using UnityEngine;

/// <summary>
/// Drives an oink warrior: it walks along its path to within tryAttackRange of its target, then stands and opens its combo of swings each time its attack-speed-scaled timer fills.
/// </summary>
public class UnitAI_OinkWarrior : UnitAI_NewBasic
{
    public float tryAttackRange = 2f;
    public Timer tryAttackTimer = new Timer(3f);

    private Unit_OinkWarrior oink;

    protected override void Awake()
    {
        base.Awake();
        oink = GetComponent<Unit_OinkWarrior>();
        // A random start keeps units spawned together from attacking in step.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        Vector2 toTarget = CurrentTarget.transform.position - transform.position;
        if (oink.IsAttacking)
        {
            Avatar.Stop();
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
            oink.StartAttack();
        }
    }
}
