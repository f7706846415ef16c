/// <summary>
/// Drives a cat assassin, which leaps and throws its shuriken: UnitAI_ApproachAndAttack, attacking from up to 5 units.
/// </summary>
public class UnitAI_CatAssassin : UnitAI_ApproachAndAttack
{
    private Unit_CatAssassin unit;

    protected override bool IsAttacking => unit.IsAttackingServerside;

    protected override void StartAttack() => unit.JumpAttack();

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_CatAssassin>();
        tryAttackRange = 5f;
    }
}
