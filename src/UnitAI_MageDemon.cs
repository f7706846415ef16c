using UnityEngine;

/// <summary>
/// Drives a mage demon, which casts its line attack: UnitAI_ApproachAndAttack, attacking from up
/// to 6 units; a target that comes within blinkDistance makes it blink away to blinkRange from it,
/// kept inside its prevent areas (its battle zone).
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
            unit.Blink(unit.TopdownRigidbody.ClampToPreventAreas(CurrentTarget.transform.position + (Vector3)(fromTarget.normalized * blinkRange)));
        }
        base.OnAIUpdate_FoundEnemy();
    }
}
