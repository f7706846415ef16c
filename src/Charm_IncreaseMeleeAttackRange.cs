/*
 * Extends weapon range through the WeaponRange custom stat while the charm is active and shows the
 * per-level amount under RANGE. Enabling adds the current level's entry and disabling removes it.
 * A level change subtracts the old entry before adding the new one.
 */
using UnityEngine;

public class Charm_IncreaseMeleeAttackRange : Charm_Basic
{
	/// <summary>
	/// The array is empty by default. Enabling, disabling and level changes index it directly, so
	/// it needs an entry for every level index they can reach.
	/// </summary>
	public int[] rangeByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = rangeByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = rangeByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += rangeByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("RANGE", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.WeaponRange, rangeByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.WeaponRange, -rangeByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.WeaponRange, -rangeByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.WeaponRange, rangeByLevel[newIdx]);
	}
}
