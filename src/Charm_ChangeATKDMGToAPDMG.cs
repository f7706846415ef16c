/*
 * Moves part of the owner's damage bonus from weapon damage to magic damage. Enable subtracts the
 * level's value from WeaponDamageBonus and adds it to MagicDamageBonus, and disable reverses both.
 * A level change reverses the old value and then applies the new one.
 */
using static Loc;

public class Charm_ChangeATKDMGToAPDMG : Charm_Basic
{
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string bonusValue;
        if (!showAllLevel)
        {
            bonusValue = bonusByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            bonusValue = bonusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + bonusByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[]
        {
            new KeywordValue("PERCENT", bonusValue, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    /// <summary>
    /// Starts empty and is indexed directly, so it must hold an entry for every level index before
    /// the effect is enabled or the level changes.
    /// </summary>
    public int[] bonusByLevel = new int[0];

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        var oldLevel = CurrentLevelToIdx();
        // With an entry of 20, the weapon bonus drops by 20 and the magic bonus rises by 20, so
        // their sum is unchanged.
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, -bonusByLevel[oldLevel]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, bonusByLevel[oldLevel]);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        var oldLevel = CurrentLevelToIdx();
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, bonusByLevel[oldLevel]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -bonusByLevel[oldLevel]);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        var oldLevelIdx = LevelToIdx(oldLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, bonusByLevel[oldLevelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -bonusByLevel[oldLevelIdx]);
        var newLevelIdx = LevelToIdx(newLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, -bonusByLevel[newLevelIdx]);
        NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, bonusByLevel[newLevelIdx]);
    }
}
