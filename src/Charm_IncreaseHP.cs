/// <summary>
/// Raises the avatar's maximum HP by a per-level amount while the charm is active and shows it
/// under HP. Enabling adds the current level's entry through AddMaxHp and disabling subtracts it. A
/// level change subtracts the old entry and then adds the new one. These paths index addHPByLevel
/// directly, and the array is empty by default, so it needs an entry for every reachable level
/// index.
/// </summary>
public class Charm_IncreaseHP : Charm_Basic
{
	public int[] addHPByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = addHPByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = addHPByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += addHPByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("HP", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxHp(addHPByLevel[idx], true);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxHp(-addHPByLevel[idx], true);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		NetworkAvatar.AddMaxHp(-addHPByLevel[LevelToIdx(oldLevel)], true);
		NetworkAvatar.AddMaxHp(addHPByLevel[LevelToIdx(newLevel)], true);
	}
}
