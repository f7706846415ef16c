/*
 * While enabled, this charm reserves a fixed amount of the avatar's mana and adds a
 * level-dependent magic damage bonus, then takes both away on disable. On a level change it swaps
 * the old level's bonus for the new one, so the stat it added always matches the current level.
 */
using UnityEngine;

public class Charm_ReservedMPBonus : Charm_Basic
{
    public int[] damageByLevel = new int[] { 5, 12, 20 };
    public int mpReserve = 20;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueText;
        if (!showAllLevel)
        {
            valueText = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        }
        else
        {
            valueText = damageByLevel.SafeRandomAccess(0).ToString() + "→" +
                        damageByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new Loc.KeywordValue[] {
                new Loc.KeywordValue("RES", mpReserve.ToString()),
                new Loc.KeywordValue("PERCENT", valueText, GetPositiveColor(virtualLevelOffset)),
            };
    }


    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // The reservation is a flat amount that does not depend on level.
        NetworkAvatar.reservedMp += mpReserve;
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, damageByLevel.SafeRandomAccess(CurrentLevelToIdx()));
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.reservedMp -= mpReserve;
        // The amount removed must equal the amount OnEnabledEffect added, so it is read at the
        // same current level.
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -damageByLevel.SafeRandomAccess(CurrentLevelToIdx()));
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Example: moving from level index 0 to 1 subtracts 5 and adds 12, a net gain of 7.
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -damageByLevel.SafeRandomAccess(LevelToIdx(oldLevel)));
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, damageByLevel.SafeRandomAccess(LevelToIdx(newLevel)));
    }
}
