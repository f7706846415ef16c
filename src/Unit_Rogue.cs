/// <summary>
/// Unit with only the behaviour inherited from UnitAvatar.
/// </summary>
public class Unit_Rogue : UnitAvatar
{
}
