/// <summary>
/// Drives a fanatic demon soldier, whose attack starts its slashes: UnitAI_ApproachAndAttack, striking from up to 2.5 units.
/// </summary>
public class UnitAI_FanaticDemonSoldier : UnitAI_ApproachAndAttack
{
    private Unit_FanaticDemonSoldier demonSoldier;

    public UnitAI_FanaticDemonSoldier()
    {
        tryAttackRange = 2.5f;
    }

    protected override bool IsAttacking => demonSoldier.IsComboAttacking;

    protected override void StartAttack() => demonSoldier.StartAttack();

    protected override void Awake()
    {
        base.Awake();
        demonSoldier = GetComponent<Unit_FanaticDemonSoldier>();
    }
}
