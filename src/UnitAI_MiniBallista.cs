/// <summary>
/// Drives the charm's mini ballista: UnitAI_ApproachAndAttack, coming within tryAttackRange of its
/// target and firing its fan of bullets (Attack) each time its timer fills; with no target it
/// follows its leader.
/// </summary>
public class UnitAI_MiniBallista : UnitAI_ApproachAndAttack
{
    private Unit_MiniBallista unit;

    protected override bool IsAttacking => unit.IsAttackingServerside;

    protected override void StartAttack() => unit.Attack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_MiniBallista>();
    }
}
