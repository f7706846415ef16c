/// <summary>
/// Drives a cannon demon, which lobs its shell near its target: UnitAI_ApproachAndAttack, attacking from up to 7 units.
/// </summary>
public class UnitAI_CannonDemon : UnitAI_ApproachAndAttack
{
    private Unit_CannonDemon unit;

    protected override bool IsAttacking => unit.state != Unit_CannonDemon.EState.Idle;

    protected override void StartAttack() => unit.FireBullet(CurrentTarget);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_CannonDemon>();
        tryAttackRange = 7f;
    }
}
