/*
 * Adds a level-scaled amount to the avatar's additionalPerfectGuardTime and shows it in the
 * tooltip. Enable adds the current level's entry and disable subtracts it. A level change
 * subtracts the old entry before adding the new one, so the field returns to its prior value after
 * a matching disable.
 */
using UnityEngine;

public class Charm_IncreasePerfectGuardTime : Charm_Basic
{
	public float[] addTimeByLevel = new float[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			// Plain ToString forces no plus sign here, unlike most other charm tooltips.
			arg = addTimeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			arg = addTimeByLevel.SafeRandomAccess(0) + "→" + addTimeByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("TIME", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.additionalPerfectGuardTime += addTimeByLevel[idx];
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.additionalPerfectGuardTime -= addTimeByLevel[idx];
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.additionalPerfectGuardTime -= addTimeByLevel[oldIdx];
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.additionalPerfectGuardTime += addTimeByLevel[newIdx];
	}

	public override bool Weaved()
	{
		return true;
	}
}
