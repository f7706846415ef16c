/// <summary>
/// A fanatic mouse that circles at a distance and lunges in to strike (UnitAI_MouseFanatic).
/// </summary>
public class Unit_MouseFanatic : Unit_Soldier
{
}
