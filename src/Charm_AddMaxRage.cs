/// <summary>
/// Declares a charm with no members of its own, so it behaves exactly as Charm_Basic.
/// </summary>
public class Charm_AddMaxRage : Charm_Basic
{
}
