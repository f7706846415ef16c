/// <summary>
/// A charm that holds a magic (ContainedMagic); the skill controller casts it through the weapon
/// controller.
/// </summary>
public class Charm_Magic : Charm_Basic
{
    public MagicEntity ContainedMagic;
    /// <summary>Percents that the charms beside it add to the magic's MP cost and to its cooldown recovery.</summary>
    public int AdditionalCost { get; set; }
    public int AdditionalcooldownRecoverySpeed { get; set; }
}
