/// <summary>
/// Declares a Charm_Basic subclass with no members of its own.
/// </summary>
public class Charm_FireBulletOnKill : Charm_Basic
{
}
