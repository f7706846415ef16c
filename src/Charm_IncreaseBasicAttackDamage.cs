/// <summary>
/// Raises the basic attack damage bonus stat by a per-level amount while the charm is active and
/// shows that amount under BASIC_ATTACK_DAMAGE. Tooltip reads go through SafeRandomAccess in Clamp
/// mode, but enabling, disabling and level changes index incrementByLevel directly. The array is
/// empty by default, so it needs an entry at every index those level conversions can return. A
/// level change subtracts the old entry before adding the new one, so one entry's worth stays
/// applied.
/// </summary>
public class Charm_IncreaseBasicAttackDamage : Charm_Basic
{
	public int[] incrementByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = incrementByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = incrementByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += incrementByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("BASIC_ATTACK_DAMAGE", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, incrementByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -incrementByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -incrementByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, incrementByLevel[newIdx]);
	}
}
