/*
 * Adds a level-based amount to the owner's MovingCastSpeed stat while enabled, but only when the
 * owner has a SkillController. That controller is cached when the charm connects. effectApplied
 * records whether the bonus was added, so a level change swaps the old level's amount for the new
 * one only in that case. Disabling subtracts the current level's amount.
 */
using UnityEngine;
using Mirror;


public class Charm_MovingCast : Charm_Basic
{
    /// <summary>
    /// The stat code indexes this array directly, without the clamping used by the tooltip, so
    /// level indices must stay within its three entries.
    /// </summary>
    public int[]                    speedByLevel = new int[] { 33, 66, 100 };

    SkillController                 skillController;
    bool                            effectApplied;


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string speed;
        if (showAllLevel == false)
        {
            speed = (ArrayExtensions.SafeRandomAccess(speedByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString("+0.#;-#.#");
        }
        else
        {
            speed = (ArrayExtensions.SafeRandomAccess(speedByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp)).ToString("+0.#;-#.#") + "→" + (ArrayExtensions.SafeRandomAccess(speedByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("SPEED", speed, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        skillController = NetworkAvatar.GetComponent<SkillController>();
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        skillController = null;
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();


        if (skillController)
        {
            int lv = CurrentLevelToIdx();
            NetworkAvatar.AddCustomStat(ECustomStat.MovingCastSpeed, speedByLevel[lv]);
            effectApplied = true;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (skillController)
        {
            int lv = CurrentLevelToIdx();
            NetworkAvatar.AddCustomStat(ECustomStat.MovingCastSpeed, -speedByLevel[lv]);
        }
        // Cleared even without a SkillController, so later level changes leave the stat alone.
        effectApplied = false;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        if (!effectApplied)
            return;

        // Example: moving from index 0 to 1 removes 33 and adds 66, leaving this charm's net
        // contribution at 66.
        int lv1 = LevelToIdx(oldLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.MovingCastSpeed, -speedByLevel[lv1]);
        
        int lv2 = LevelToIdx(newLevel);
        NetworkAvatar.AddCustomStat(ECustomStat.MovingCastSpeed, speedByLevel[lv2]);
    }
}
