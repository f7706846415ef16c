using System;
using UnityEngine;

/// <summary>
/// A charm that holds a magic (ContainedMagic); the skill controller casts it through the weapon
/// controller. CreateMagic spawns the magic's skill, raises the avatar's OnBeginCastMagicServerside
/// (a magic cast begins) and hands the skill to OnCreateMagic before it acts.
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
        if (NetworkAvatar && NetworkAvatar.TryGetComponent(out SkillController skillController))
        {
            skillController.OnBeginCastMagicServerside?.Invoke();
        }
        OnCreateMagic?.Invoke(this, skill);
        return skill;
    }
}
