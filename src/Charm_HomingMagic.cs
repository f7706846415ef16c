/// <summary>
/// Adds no members and only inherits Charm_StatusInstance behavior.
/// </summary>
public class Charm_HomingMagic : Charm_StatusInstance
{

}
