/// <summary>
/// Raises the avatar's money drop stat by a per-level amount while the charm is active, labelled
/// RATE in the tooltip. Every read goes through SafeRandomAccess in Clamp mode, including enabling,
/// disabling and the level swap, which always runs. For example, a change from index 1 to index 3
/// subtracts 30 and adds 50, leaving this charm's share at 50. Disabling then removes the amount
/// for whatever level is current at that time.
/// </summary>
public class Charm_IncreaseGoldDropRate : Charm_Basic
{
	public int[] goldDropBonusByLevel = new int[4] { 20, 30, 40, 50 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = goldDropBonusByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = goldDropBonusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += goldDropBonusByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("RATE", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.MoneyDrop, goldDropBonusByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.MoneyDrop, -goldDropBonusByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MoneyDrop, -goldDropBonusByLevel.SafeRandomAccess(LevelToIdx(oldLevel), ArrayExtensions.ERandomAccessType.Clamp));
		NetworkAvatar.AddCustomStat(ECustomStat.MoneyDrop, goldDropBonusByLevel.SafeRandomAccess(LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp));
	}
}
