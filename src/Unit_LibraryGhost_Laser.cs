/// <summary>
/// A ghost that fires a laser (a laser bullet) from its fire point at its aim.
/// </summary>
public class Unit_LibraryGhost_Laser : Unit_Shooter
{
    public void Attack()
    {
        StartAttack();
    }
}
