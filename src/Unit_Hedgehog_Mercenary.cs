/// <summary>
/// A hired hedgehog that fires its spines at its aim; CurrentState tells whether it is attacking.
/// </summary>
public class Unit_Hedgehog_Mercenary : Unit_Shooter
{
    public enum EState
    {
        Idle,
        Attack,
    }

    public EState CurrentState => IsAttacking ? EState.Attack : EState.Idle;

    public void Attack()
    {
        StartAttack();
    }
}
