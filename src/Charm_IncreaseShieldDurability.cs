/*
 * Adds a level-scaled amount to maxGuardPower on each of the avatar's sub shields. Enable adds it
 * to shields already present and subscribes to the add and remove events, so later shields gain
 * the bonus and departing ones lose it. Disable unsubscribes and subtracts the bonus from the
 * shields still in the list. Unlike the range charm, no custom stat is touched, only the shields
 * themselves.
 */
using UnityEngine;

public class Charm_IncreaseShieldDurability : Charm_Basic
{
	public int[] addShieldByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			arg = addShieldByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			arg = addShieldByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addShieldByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("SHIELD", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.OnAddSubShield += OnAddSubShield;
		NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			subShield.maxGuardPower += addShieldByLevel[idx];
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.OnAddSubShield -= OnAddSubShield;
		NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			subShield.maxGuardPower -= addShieldByLevel[idx];
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		// Every shield loses the old entry before gaining the new one, so entries 10 then 30 leave
		// each shield 20 higher.
		foreach (UnitSubShield subShield in NetworkAvatar.subShieldList)
		{
			subShield.maxGuardPower -= addShieldByLevel[oldIdx];
		}
		int newIdx = LevelToIdx(newLevel);
		foreach (UnitSubShield subShield2 in NetworkAvatar.subShieldList)
		{
			subShield2.maxGuardPower += addShieldByLevel[newIdx];
		}
	}

	private void OnAddSubShield(UnitSubShield shield)
	{
		int idx = CurrentLevelToIdx();
		shield.maxGuardPower += addShieldByLevel[idx];
	}

	private void OnRemoveSubShield(UnitSubShield shield)
	{
		int idx = CurrentLevelToIdx();
		// Removes the amount that OnAddSubShield gave at the current level as the shield leaves
		// the list.
		shield.maxGuardPower -= addShieldByLevel[idx];
	}

	public override bool Weaved()
	{
		return true;
	}
}
