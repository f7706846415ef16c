using Mirror;

/// <summary>
/// Base of everything on the network that can be hit: units, breakable props, spawners.
/// </summary>
public abstract class CombatBehaviour : NetworkBehaviour
{
    public abstract EApplyDamageResult ApplyDamage(DamageInstance instance);

    /// <summary>What its body is made of, which picks the sound of a hit on it.</summary>
    public int BodyMaterial;
}
