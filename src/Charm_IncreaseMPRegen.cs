/*
 * Grants a flat MP regeneration bonus through the avatar's MPRegen custom stat and formats the
 * same value for the tooltip. The amount comes from addMPRegenByLevel by level index. Enable adds
 * the current entry and disable subtracts it. A level change swaps the old entry for the new one,
 * so the stat returns to its prior value after a matching disable.
 */
using UnityEngine;

public class Charm_IncreaseMPRegen : Charm_Basic
{
	public int[] addMPRegenByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			// "+0;-#" forces a sign on positives and zero, so 5 gives "+5", 0 gives "+0" and -3
			// gives "-3".
			arg = addMPRegenByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			arg = addMPRegenByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addMPRegenByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("MPREGEN", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMPRegenByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMPRegenByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMPRegenByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMPRegenByLevel[newIdx]);
	}

	public override bool Weaved()
	{
		return true;
	}
}
