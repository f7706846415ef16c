/// <summary>
/// A golem cow that charges: its attack dashes it along its aim as its fire data says.
/// </summary>
public class Unit_GolemCow : Unit_Soldier
{
    public void ChargeAttack()
    {
        StartAttack();
    }
}
