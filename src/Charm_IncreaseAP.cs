/*
 * Grants a flat AP bonus that follows the charm's level and supplies the value for the AP tooltip
 * keyword. Enabling adds the amount for the current level as a custom stat, and disabling
 * subtracts it. A level change swaps the old amount for the new one, so only one level's worth
 * stays applied.
 */
using UnityEngine;

public class Charm_IncreaseAP : Charm_Basic
{
	public int[] apBonusByLevel = new int[3] { 5, 14, 20 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = apBonusByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			// The all-levels form joins the first entry and the maxLevel entry with an arrow, and
			// only the first gets a sign. If maxLevel reaches the last slot, this gives "+5→20".
			value = apBonusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += apBonusByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("AP", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.AP, apBonusByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.AP, -apBonusByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// The old level's amount is removed before the new one is added. Going from index 0 to
		// index 1 applies -5 and then +14, which leaves 14 from this charm.
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.AP, -apBonusByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.AP, apBonusByLevel[newIdx]);
	}
}
