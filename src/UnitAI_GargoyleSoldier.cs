/// <summary>
/// Drives a gargoyle soldier: UnitAI_ApproachAndAttack, attacking from up to 3 units with one of its
/// attacks drawn at random: its swing, its shockwave or its flying smash.
/// </summary>
public class UnitAI_GargoyleSoldier : UnitAI_ApproachAndAttack
{
    private Unit_GargoyleSoldier unit;

    protected override bool IsAttacking => unit.IsAttacking;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, unit.Shockwave, unit.FlyingSmash);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_GargoyleSoldier>();
        tryAttackRange = 3f;
    }
}
