/// <summary>
/// Raises the avatar's maximum MP by a per-level amount while the charm is active and shows it
/// under MP. Enabling calls AddMaxMp with the current level's entry, and disabling calls it with
/// the negated entry. A level change removes the old entry before adding the new one. These paths
/// index addMPByLevel directly, and the array is empty by default, so it needs an entry for every
/// level index they can reach.
/// </summary>
public class Charm_IncreaseMP : Charm_Basic
{
	public int[] addMPByLevel = new int[0];

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = addMPByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = addMPByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += addMPByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("MP", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxMp(addMPByLevel[idx]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
		NetworkAvatar.AddMaxMp(-addMPByLevel[idx]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		int oldIdx = LevelToIdx(oldLevel);
		NetworkAvatar.AddMaxMp(-addMPByLevel[oldIdx]);
		int newIdx = LevelToIdx(newLevel);
		NetworkAvatar.AddMaxMp(addMPByLevel[newIdx]);
	}
}
