/// <summary>
/// Drives the hard baba merchant: UnitAI_ApproachAndAttack, attacking from up to 1.5 units (its swing
/// and stomp reach 2) with one of its attacks drawn at random: its swing, its stomp, its rotating
/// laser or its ice spear at the target. Finding a target turns its battle mode on.
/// </summary>
public class UnitAI_BabaMerchantHard : UnitAI_ApproachAndAttack
{
    private Unit_BabaMerchantHard unit;

    protected override bool IsAttacking => unit.state != Unit_BabaMerchantHard.EState.Idle;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, unit.Stomp, unit.RotateLaser, () => unit.FireSpear(CurrentTarget.transform.position));

    protected override void OnFoundTarget(bool exMark) => unit.battleMode = true;

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_BabaMerchantHard>();
        tryAttackRange = 1.5f;
    }
}
