/// <summary>
/// A lantern demon, which trails its most wounded ally (UnitAI_LanternDemon).
/// </summary>
public class Unit_LanternDemon : UnitAvatar
{
}
