/*
 * Adds a per-level fire count to the inherited summon charm. On enable, the base enable runs
 * first, and then the count for the current level is written onto greenbatObject. On a level
 * change, the new level's count is written. The tooltip shows both the count and the inherited
 * per-level damage.
 */
using Mirror;
using UnityEngine;
using FMODUnity;
using NaughtyAttributes;
using TMPro;

public class Charm_SummonRedPlanet : Charm_SummonGreenBat
{
    [Header("Red Planet")]
    public int[] countByLevel = new int[0];

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // string量の文字列
        string damage;
        // int量の文字列
        string count;

        // 個人レベルの時は、現在の個人レベルの値を
        // すべてのレベルを見せる時は、全てを見せる
        if (!showAllLevel)
            damage = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else
            damage = damageByLevel.SafeRandomAccess(0) + "→" + damageByLevel.SafeRandomAccess(maxLevel);
        // Follows the damage pattern: a single level shows one value, while the all-level view
        // joins index 0 and index maxLevel with an arrow, for example "3→6".
        if (!showAllLevel)
            count = countByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else
            count = countByLevel.SafeRandomAccess(0) + "→" + countByLevel.SafeRandomAccess(maxLevel);
        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("COUNT", count, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("DAMAGE", damage, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // The count is written only if the base enable produced a greenbatObject; otherwise there
        // is nothing to set.
        if (greenbatObject)
        {
            greenbatObject.fireCount = countByLevel.SafeRandomAccess(CurrentLevelToIdx());
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        if (greenbatObject)
        {
            greenbatObject.fireCount = countByLevel.SafeRandomAccess(LevelToIdx(newLevel));
        }
    }
}
