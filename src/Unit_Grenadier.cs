/// <summary>
/// A grenadier: it throws its bomb (a lobbed bullet that explodes where it lands) at its aim.
/// </summary>
public class Unit_Grenadier : Unit_Shooter
{
    public void Attack()
    {
        StartAttack();
    }
}
