/*
 * Adds a per-level amount to the avatar's invincibleTime while enabled and removes the same amount
 * when disabled. A level change swaps the old level's amount for the new one. BuildKeywords shows
 * the amount as signed seconds.
 */
using UnityEngine;

public class Charm_HitInvincible : Charm_Basic
{
    /// <summary>
    /// Per-level seconds added to invincibility.
    /// </summary>
    public float[] addTimeByLevel = new float[] { 0.3f, 0.8f, 1.5f };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string TIME;
        // "+0.#;-#.#" prints positive values with a plus sign, so 0.3 becomes "+0.3".
        if (!showAllLevel)
            TIME = addTimeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0.#;-#.#");
        else
            TIME = addTimeByLevel.SafeRandomAccess(0).ToString("+0.#;-#.#") + "\u2192" + addTimeByLevel.SafeRandomAccess(maxLevel).ToString();

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("TIME", TIME, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.invincibleTime += addTimeByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.invincibleTime -= addTimeByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // Moving from the first to the second level subtracts 0.3 and adds 0.8, a net gain of 0.5,
        // which leaves exactly one level's amount applied.
        NetworkAvatar.invincibleTime -= addTimeByLevel.SafeRandomAccess(LevelToIdx(oldLevel));
        NetworkAvatar.invincibleTime += addTimeByLevel.SafeRandomAccess(LevelToIdx(newLevel));
    }
}
