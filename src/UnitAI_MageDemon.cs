/// <summary>
/// Drives a mage demon, which casts its line attack: UnitAI_ApproachAndAttack, attacking from up to 6 units.
/// </summary>
public class UnitAI_MageDemon : UnitAI_ApproachAndAttack
{
    private Unit_MageDemon unit;

    protected override bool IsAttacking => unit.IsAttacking;

    protected override void StartAttack() => unit.StartAttack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_MageDemon>();
        tryAttackRange = 6f;
    }
}
