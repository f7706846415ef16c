/// <summary>
/// A library drone: it fires its bullets at its aim (StartAttack).
/// </summary>
public class Unit_LibraryDrone : Unit_Shooter
{
}
