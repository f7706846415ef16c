/*
 * Widens shield guard coverage by a level-scaled percentage in two places: the avatar's
 * GuardAngleBonus custom stat and the defenseRangeAngleMultiplier of every sub shield. Enable adds
 * the bonus to existing sub shields and subscribes to the add and remove events, so shields that
 * come and go later get the same bonus. Disable reverses both and unsubscribes. A level change
 * removes the old amount from the stat and from every shield before adding the new one.
 */
using UnityEngine;

public class Charm_IncreaseShieldDefenseRange : Charm_Basic
{
	public int[] addRangeByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			arg = addRangeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			arg = addRangeByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addRangeByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("RANGE", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, addRangeByLevel[idx]);
		NetworkAvatar.OnAddSubShield += OnAddSubShield;
		NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			// Entries are whole percents, so an entry of 20 adds 20 to the stat and 0.2 to each
			// shield's multiplier.
			subShield.defenseRangeAngleMultiplier += (float)addRangeByLevel[idx] / 100f;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, -addRangeByLevel[idx]);
		NetworkAvatar.OnAddSubShield -= OnAddSubShield;
		NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			subShield.defenseRangeAngleMultiplier -= (float)addRangeByLevel[idx] / 100f;
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// Both loops walk the same subShieldList, so each shield ends with exactly the new level's
		// share; entries 10 then 25 net +15 on the stat and +0.15 per shield.
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, -addRangeByLevel[oldIdx]);
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			subShield.defenseRangeAngleMultiplier -= (float)addRangeByLevel[oldIdx] / 100f;
		}
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.GuardAngleBonus, addRangeByLevel[newIdx]);
		foreach (UnitSubShield subShield2 in NetworkAvatar.subShieldList)
		{
			subShield2.defenseRangeAngleMultiplier += (float)addRangeByLevel[newIdx] / 100f;
		}
	}

	private void OnAddSubShield(UnitSubShield shield)
	{
		int idx = CurrentLevelToIdx();
		shield.defenseRangeAngleMultiplier += (float)addRangeByLevel[idx] / 100f;
	}

	private void OnRemoveSubShield(UnitSubShield shield)
	{
		int idx = CurrentLevelToIdx();
		// Takes this charm's share off a shield as it leaves the list, so the removed shield no
		// longer carries it.
		shield.defenseRangeAngleMultiplier -= (float)addRangeByLevel[idx] / 100f;
	}

	public override bool Weaved()
	{
		return true;
	}
}
