/*
 * Grants the owner extra max HP and max MP from per-level tables while the effect is enabled. A
 * targeted RPC to the owner's client also toggles a carrot heart on the HP bar. Enable adds the
 * current level's amounts, disable subtracts them, and a level change swaps the old level's
 * amounts for the new level's. The totals therefore stay balanced only as long as these calls pair
 * up.
 */
using Mirror;
using static Loc;
using UnityEngine;

public class Charm_CarrotCharm : Charm_Basic
{
    /// <summary>
    /// These tables are indexed directly, unlike the clamped lookups used for display, so every
    /// reachable level index must be below their length of 4.
    /// </summary>
    public int[] addHpByLevel = new int[] { 5, 10, 15, 20 };
    public int[] addMpByLevel = new int[] { 5, 10, 15, 20 };
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.AddMaxHp(addHpByLevel[CurrentLevelToIdx()], true);
        NetworkAvatar.AddMaxMp(addMpByLevel[CurrentLevelToIdx()]);
        TargetSetCarrotUI(NetworkAvatar.connectionToClient, true);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.AddMaxHp(-addHpByLevel[CurrentLevelToIdx()], true);
        NetworkAvatar.AddMaxMp(-addMpByLevel[CurrentLevelToIdx()]);
        TargetSetCarrotUI(NetworkAvatar.connectionToClient, false);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // The old amounts come off before the new ones are added; going from index 1 to index 2
        // changes max HP by -10 and then +15, a net +5.
        NetworkAvatar.AddMaxHp(-addHpByLevel[LevelToIdx(oldLevel)], true);
        NetworkAvatar.AddMaxMp(-addMpByLevel[LevelToIdx(oldLevel)]);
        NetworkAvatar.AddMaxHp(addHpByLevel[LevelToIdx(newLevel)], true);
        NetworkAvatar.AddMaxMp(addMpByLevel[LevelToIdx(newLevel)]);
    }

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string hpValue;
        if (!showAllLevel)
        {
            hpValue = addHpByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            hpValue = addHpByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + addHpByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        string mpValue;
        if (!showAllLevel)
        {
            mpValue = addMpByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            mpValue = addMpByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + addMpByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[]
        {
            new KeywordValue("HP", hpValue, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("MP", mpValue, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    [TargetRpc]
    public void TargetSetCarrotUI(NetworkConnectionToClient conn, bool value)
    {
        UIManager.Instance.GetElement<UI_HPBar>().SetCarrotHeart(value);
    }
}
