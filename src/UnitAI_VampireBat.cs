/// <summary>
/// Drives the vampire bat: UnitAI_ApproachAndAttack, attacking from up to 4 units with one of its
/// attacks drawn at random: its bite, its bullet hell at the target or its ranged attack.
/// </summary>
public class UnitAI_VampireBat : UnitAI_ApproachAndAttack
{
    private Unit_VampireBat unit;

    protected override bool IsAttacking => unit.state != Unit_VampireBat.EState.Idle;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, () => unit.BulletHell(CurrentTarget), unit.RangedAttack);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_VampireBat>();
        tryAttackRange = 4f;
    }
}
