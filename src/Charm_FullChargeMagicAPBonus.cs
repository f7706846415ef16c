/// <summary>
/// Adds nothing to Charm_Basic and behaves exactly like its base class.
/// </summary>
public class Charm_FullChargeMagicAPBonus : Charm_Basic
{
}
