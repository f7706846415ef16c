/*
 * Adds a level-based critical damage bonus to the avatar's custom stats while the effect is
 * enabled. The amount added on enable is subtracted on disable, and a level change swaps the old
 * level's amount for the new one. The stat stays balanced only if every addition is paired with a
 * matching removal of the same level's value.
 */
using SteamworksHeathenUnofficial.SteamworksNative;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class Charm_WarmStone : Charm_Basic
{
    public int[] criticalDamageByLevel = new int[] { 5, 10, 15, 20 };

    override protected void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, criticalDamageByLevel[CurrentLevelToIdx()]);
    }

    override protected void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -criticalDamageByLevel[CurrentLevelToIdx()]);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -criticalDamageByLevel[LevelToIdx(oldLevel)]);
        NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, criticalDamageByLevel[LevelToIdx(newLevel)]);
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (showAllLevel == false)
        {
            // The "+0;-#" format prints positive values with a sign, so 10 reads "+10"; the upper
            // end of the range has no sign, as in "+5→20".
            value = criticalDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            value = criticalDamageByLevel.SafeRandomAccess().ToString("+0;-#") + "→" + criticalDamageByLevel.SafeRandomAccess(maxLevel).ToString();
        }
        return new Loc.KeywordValue[] { new Loc.KeywordValue("CRITICAL_DAMAGE", value, GetPositiveColor(virtualLevelOffset)) };
    }
}
