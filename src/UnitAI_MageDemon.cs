using UnityEngine;

/// <summary>
/// Drives a mage demon, which casts its line attack: UnitAI_ApproachAndAttack, attacking from up
/// to 6 units; a target that comes within blinkDistance makes it blink away to blinkRange from it,
/// inside its prevent areas (its battle zone).
/// </summary>
public class UnitAI_MageDemon : UnitAI_ApproachAndAttack
{
    public float blinkDistance = 2f;
    public float blinkRange = 5f;

    private Unit_MageDemon unit;

    protected override bool IsAttacking => unit.IsAttacking || unit.IsBlinking;

    protected override void StartAttack() => unit.StartAttack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_MageDemon>();
        tryAttackRange = 6f;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        Vector2 fromTarget = transform.position - CurrentTarget.transform.position;
        if (!IsAttacking && fromTarget.magnitude < blinkDistance)
        {
            unit.Blink(BlinkPoint(fromTarget));
        }
        base.OnAIUpdate_FoundEnemy();
    }

    /// <summary>
    /// The point blinkRange from the target away from it, kept inside the prevent areas; where
    /// they cut it short (a corner of its zone), the eighth turn of that direction that lands
    /// farthest from the target.
    /// </summary>
    private Vector3 BlinkPoint(Vector2 fromTarget)
    {
        Vector3 target = CurrentTarget.transform.position;
        Vector3 away = fromTarget.sqrMagnitude > 0f ? (Vector3)fromTarget.normalized : Vector3.right;
        Vector3 best = transform.position;
        for (int i = 0; i < 8; i++)
        {
            Vector3 point = unit.TopdownRigidbody.ClampToPreventAreas(target + Quaternion.Euler(0f, 0f, i * 45f) * away * blinkRange);
            if ((point - target).sqrMagnitude > (best - target).sqrMagnitude)
            {
                best = point;
            }
        }
        return best;
    }
}
