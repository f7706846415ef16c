/*
 * Adds attack speed as a custom stat while the charm is active and builds the ATTACK_SPEED tooltip
 * value. Every read goes through SafeRandomAccess in Clamp mode, including the stat changes. A
 * level change only moves the stat when the avatar has a WeaponController.
 */
using UnityEngine;

public class Charm_IncreaseAttackSpeed : Charm_Basic
{
	/// <summary>
	/// The array starts empty, so the per-level values must be supplied before the charm is used.
	/// </summary>
	public int[] atkSpeedByLevel = new int[0];

	private int appliedAtkSpeed;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = atkSpeedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = atkSpeedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += atkSpeedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("ATTACK_SPEED", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		appliedAtkSpeed = atkSpeedByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		NetworkAvatar.AddCustomStat(ECustomStat.AttackSpeed, appliedAtkSpeed);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.AttackSpeed, -appliedAtkSpeed);
		appliedAtkSpeed = 0;
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// Without a WeaponController, the stat keeps the amount added when the charm was enabled.
		// Disabling later subtracts the amount that was actually added.
		if ((bool)WeaponController)
		{
			int oldIdx = LevelToIdx(oldLevel);
			NetworkAvatar.AddCustomStat(ECustomStat.AttackSpeed, -atkSpeedByLevel.SafeRandomAccess(oldIdx, ArrayExtensions.ERandomAccessType.Clamp));
			appliedAtkSpeed -= atkSpeedByLevel.SafeRandomAccess(oldIdx, ArrayExtensions.ERandomAccessType.Clamp);
			int newIdx = LevelToIdx(newLevel);
			NetworkAvatar.AddCustomStat(ECustomStat.AttackSpeed, atkSpeedByLevel.SafeRandomAccess(newIdx, ArrayExtensions.ERandomAccessType.Clamp));
			appliedAtkSpeed += atkSpeedByLevel.SafeRandomAccess(newIdx, ArrayExtensions.ERandomAccessType.Clamp);
		}
	}
}
