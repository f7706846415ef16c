/// <summary>
/// Drives a capybara fanatic, which casts its curse at its target: UnitAI_ApproachAndAttack, attacking from up to 6 units.
/// </summary>
public class UnitAI_CapybaraFanatic : UnitAI_ApproachAndAttack
{
    private Unit_CapybaraFanatic unit;

    protected override bool IsAttacking => unit.IsAttacking;

    protected override void StartAttack() => unit.Attack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_CapybaraFanatic>();
        tryAttackRange = 6f;
    }
}
