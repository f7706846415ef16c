using UnityEngine;

/// <summary>
/// A golem that launches missiles at its aim, turned to the side its target is on.
/// </summary>
public class Unit_LibraryMissileGolem : Unit_Shooter
{
    public void Attack(int direction)
    {
        if (direction != 0)
        {
            TopdownRigidbody.Direction = Mathf.Sign(direction);
        }
        StartAttack();
    }
}
