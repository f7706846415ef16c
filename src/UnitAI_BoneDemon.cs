/// <summary>
/// Drives a bone demon, which fires its fan of bullets and its follow-up shells: UnitAI_ApproachAndAttack, attacking from up to 6 units.
/// </summary>
public class UnitAI_BoneDemon : UnitAI_ApproachAndAttack
{
    private Unit_BoneDemon unit;

    protected override bool IsAttacking => unit.state != Unit_BoneDemon.EState.Idle;

    protected override void StartAttack() => unit.FireBullet(CurrentTarget);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_BoneDemon>();
        tryAttackRange = 6f;
    }
}
