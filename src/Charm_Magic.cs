using System;
using UnityEngine;

/// <summary>
/// A charm that holds a magic (ContainedMagic); the skill controller casts it through the weapon
/// controller. CreateMagic spawns the magic's skill and hands it to OnCreateMagic before it acts.
/// </summary>
public class Charm_Magic : Charm_Basic, IMagicCharm
{
    public MagicEntity ContainedMagic;
    /// <summary>Percents that the charms beside it add to the magic's MP cost and to its cooldown recovery.</summary>
    public int AdditionalCost { get; set; }
    public int AdditionalcooldownRecoverySpeed { get; set; }

    public event Action<IMagicCharm, ActiveSkill> OnCreateMagic;

    MagicEntity IMagicCharm.ContainedMagic => ContainedMagic;

    public ActiveSkill CreateMagic(Vector3 position)
    {
        ActiveSkill skill = ActiveSkill.Pool.Spawn(ContainedMagic.magicPrefab, position);
        OnCreateMagic?.Invoke(this, skill);
        return skill;
    }
}
