using UnityEngine;

/// <summary>
/// Drives a fanatic demon soldier: it walks along its path to within tryAttackRange of its target, then stands and starts its slashes each time its attack-speed-scaled timer fills.
/// </summary>
public class UnitAI_FanaticDemonSoldier : UnitAI_NewBasic
{
    public float tryAttackRange = 2.5f;
    public Timer tryAttackTimer = new Timer(3f);

    private Unit_FanaticDemonSoldier demonSoldier;

    protected override void Awake()
    {
        base.Awake();
        demonSoldier = GetComponent<Unit_FanaticDemonSoldier>();
        // A random start keeps units spawned together from attacking in step.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        Vector2 toTarget = CurrentTarget.transform.position - transform.position;
        if (demonSoldier.IsComboAttacking)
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
            demonSoldier.StartAttack();
        }
    }
}
