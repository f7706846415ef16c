/// <summary>
/// Drives a goat skeleton: UnitAI_ApproachAndAttack, attacking from up to 3 units with one of its
/// attacks drawn at random: its strike, its line charge, its leap-stomp on the target or its shout.
/// </summary>
public class UnitAI_GoatSkeleton : UnitAI_ApproachAndAttack
{
    private Unit_GoatSkeleton unit;

    protected override bool IsAttacking => unit.CurrentAction != Unit_GoatSkeleton.ECurrentAction.None;

    protected override void StartAttack() => StartOneOf(unit.BasicAttack, unit.ChargedAttack, () => unit.JumpAttack(CurrentTarget.transform.position), unit.Shout);

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_GoatSkeleton>();
        tryAttackRange = 3f;
    }
}
