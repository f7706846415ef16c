/*
 * Gives a passive bonus while the charm's effect is on: a custom stat for dark-cloud attack speed,
 * plus extra lightning damage on each direct hit. The stat is added when the effect is enabled and
 * removed when it is disabled. On a level change the old level's amount is swapped for the new
 * one, so the stat always carries exactly one level's bonus. The hit handler is attached for the
 * whole connection rather than for the enabled period, so the handler checks `IsEffectEnabled`
 * itself.
 */
using UnityEngine;

public class Charm_TheTyphoonSheetmusic : Charm_StatusInstance
{
	/// <summary>
	/// Bonus for the `DARKCLOUDATKSPEEDBONUS` custom stat, by level index. In the enable, disable
	/// and level paths it is indexed directly, without the clamped access.
	/// </summary>
	public int[] cloudAttackSpeedByLevel = new int[3] { 25, 50, 100 };

	/// <summary>
	/// Flat extra lightning damage dealt on each direct attack, by level index.
	/// </summary>
	public int[] damageByLevel = new int[3] { 5, 10, 15 };

	/// <summary>
	/// Identifier attached to the extra damage instances.
	/// </summary>
	public string damageId = "Charm_TheTyphoonSheetmusic";

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			// With the custom format `0;#`, a negative value is shown without its minus sign.
			value = cloudAttackSpeedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("0;#");
		}
		else
		{
			value = cloudAttackSpeedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("0;#") + "→" + cloudAttackSpeedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		string value2;
		if (!showAllLevel)
		{
			value2 = damageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("0;#");
		}
		else
		{
			value2 = damageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("0;#") + "→" + damageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("PERCENT", value, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("DAMAGE", value2, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		// Subscribed for as long as the charm is connected, not only while enabled. This is why
		// `HandleAttackUnit` filters on `IsEffectEnabled`.
		NetworkAvatar.OnAttackUnit += HandleAttackUnit;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		NetworkAvatar.OnAttackUnit -= HandleAttackUnit;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS", cloudAttackSpeedByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		// Subtracts the same amount that `OnEnabledEffect` added, so enabling and then disabling
		// leaves the stat unchanged.
		NetworkAvatar.AddCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS", -cloudAttackSpeedByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		// Removes the old level's bonus before adding the new one. For example, going from index 0
		// to 1 means -25 then +50, a net change of +25.
		NetworkAvatar.AddCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS", -cloudAttackSpeedByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS", cloudAttackSpeedByLevel[newIdx]);
	}

	private void HandleAttackUnit(UnitAvatar target, DamageInstance damageInstance)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		if (!IsEffectEnabled)
		{
			return;
		}
		// Only direct attacks on living targets trigger the bonus.
		if (damageInstance.fromType == EDamageFromType.DirectAttack && !target.IsDead)
		{
			float num = damageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
			// The bonus hit is tagged `EDamageFromType.None`, so when it comes back through
			// `OnAttackUnit` it fails the `DirectAttack` test and does not chain into more bonus
			// hits.
			DamageInstance newDamage = DamageInstance.GetDamage(NetworkAvatar, damageId, target.transform.position, uint.MaxValue, num, EDamageType.Slice, EDamageFromType.None, Vector2.zero, 0, 0f);
			newDamage.elementalType = EDamageElementalType.Lightning;
			target.ApplyDamage(newDamage);
		}
	}
}
