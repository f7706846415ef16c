/// <summary>
/// A hand bomber: a grenadier that throws while it keeps its distance.
/// </summary>
public class Unit_HandBomber : Unit_Grenadier
{
}
