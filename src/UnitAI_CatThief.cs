/// <summary>
/// Drives a cat thief, which leaps at its target to strike: UnitAI_ApproachAndAttack, striking from up to 5 units.
/// </summary>
public class UnitAI_CatThief : UnitAI_ApproachAndAttack
{
    private Unit_CatThief catThief;

    public UnitAI_CatThief()
    {
        tryAttackRange = 5f;
    }

    protected override bool IsAttacking => catThief.isAttackingServerside;

    protected override void StartAttack() => catThief.JumpAttack();

    protected override void Awake()
    {
        base.Awake();
        catThief = GetComponent<Unit_CatThief>();
    }
}
