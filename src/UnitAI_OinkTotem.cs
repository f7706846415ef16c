/// <summary>
/// Drives an oink totem, which fires its ring of bullets: UnitAI_ApproachAndAttack, attacking from up to 5 units.
/// </summary>
public class UnitAI_OinkTotem : UnitAI_ApproachAndAttack
{
    private Unit_OinkTotem unit;

    protected override bool IsAttacking => unit.IsAttacking;

    protected override void StartAttack() => unit.Attack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_OinkTotem>();
        tryAttackRange = 5f;
    }
}
