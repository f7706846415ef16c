using System;

/// <summary>
/// A charm that holds a magic: the charms around it change its cost (a percent added to the
/// magic's MP cost) and hook each skill it creates through OnCreateMagic.
/// </summary>
public interface IMagicCharm
{
    MagicEntity ContainedMagic { get; }
    int AdditionalCost { get; set; }
    event Action<IMagicCharm, ActiveSkill> OnCreateMagic;
}
