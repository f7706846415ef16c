/// <summary>
/// Drives an oink chief: UnitAI_ApproachAndAttack, attacking from up to 2.5 units with one of its
/// attacks drawn at random: its swing or its charging spin.
/// </summary>
public class UnitAI_OinkChief : UnitAI_ApproachAndAttack
{
    private Unit_OinkChief unit;

    protected override bool IsAttacking => unit.actionState != Unit_OinkChief.EActionState.None;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, unit.SpinAttack);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_OinkChief>();
        tryAttackRange = 2.5f;
    }
}
