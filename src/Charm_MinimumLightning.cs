/*
 * Supplies tooltip text for a lightning charm. The CLOUD keyword holds the minLightningByLevel
 * value for the given level index, or the first and last values joined by an arrow when all levels
 * are shown.
 */
using UnityEngine;
using Mirror;


public class Charm_MinimumLightning : Charm_Basic
{
    [Header("Minimum Lightning")]
    public int[]                    minLightningByLevel = new int[] { 1, 2, 3, 4, 5 };
    public Timer                    restoreTimer = new Timer(0.2f);


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string cloudValue;
        if (showAllLevel == false)
        {
            cloudValue = ArrayExtensions.SafeRandomAccess(minLightningByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            // The lower bound is index 0; the upper bound is looked up with maxLevel as the index.
            cloudValue = ArrayExtensions.SafeRandomAccess(minLightningByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + ArrayExtensions.SafeRandomAccess(minLightningByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("CLOUD", cloudValue, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (NetworkAvatar.IsDead) return;
    }
}
