/// <summary>
/// A duck merchant that fires its spread of shots at its aim.
/// </summary>
public class Unit_DuckMerchant : Unit_Shooter
{
    public void Attack()
    {
        StartAttack();
    }
}
