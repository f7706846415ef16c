/// <summary>
/// A charm that holds a magic (ContainedMagic); the skill controller casts it through the weapon
/// controller.
/// </summary>
public class Charm_Magic : Charm_Basic
{
    public MagicEntity ContainedMagic;
}
