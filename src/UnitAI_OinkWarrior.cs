/// <summary>
/// Drives an oink warrior, whose attack opens its combo of swings: UnitAI_ApproachAndAttack, striking from up to 2 units.
/// </summary>
public class UnitAI_OinkWarrior : UnitAI_ApproachAndAttack
{
    private Unit_OinkWarrior oink;

    protected override bool IsAttacking => oink.IsAttacking;

    protected override void StartAttack() => oink.StartAttack();

    protected override void Awake()
    {
        base.Awake();
        oink = GetComponent<Unit_OinkWarrior>();
    }
}
