/// <summary>
/// Drives the hard baba merchant: UnitAI_ApproachAndAttack, attacking from up to 3 units with one of its
/// attacks drawn at random: its swing, its stomp, its rotating laser or its ice spear at the target.
/// </summary>
public class UnitAI_BabaMerchantHard : UnitAI_ApproachAndAttack
{
    private Unit_BabaMerchantHard unit;

    protected override bool IsAttacking => unit.state != Unit_BabaMerchantHard.EState.Idle;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, unit.Stomp, unit.RotateLaser, () => unit.FireSpear(CurrentTarget.transform.position));

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_BabaMerchantHard>();
        tryAttackRange = 3f;
    }
}
