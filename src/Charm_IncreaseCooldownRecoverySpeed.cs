/// <summary>
/// Raises cooldown recovery speed by a per-level amount while the charm is active and shows it as
/// COOLDOWN_RECOVERY_SPEED. The tooltip reads "+5" at the first level, or "+5→20" across all levels
/// if maxLevel reaches the last slot. OnConnected caches the avatar's SkillController, which is
/// used only as a guard. A level change swaps the old amount for the new one only when that
/// component exists, while enabling and disabling apply the current level's amount in every case.
/// </summary>
public class Charm_IncreaseCooldownRecoverySpeed : Charm_Basic
{
	public int[] cooldownSpeedByLevel = new int[4] { 5, 10, 15, 20 };

	private SkillController skillController;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = cooldownSpeedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = cooldownSpeedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += cooldownSpeedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("COOLDOWN_RECOVERY_SPEED", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		skillController = ((UnityEngine.Component)NetworkAvatar).GetComponent<SkillController>();
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.CooldownRecoverySpeed, cooldownSpeedByLevel[CurrentLevelToIdx()]);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.AddCustomStat(ECustomStat.CooldownRecoverySpeed, -cooldownSpeedByLevel[CurrentLevelToIdx()]);
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if ((bool)skillController)
		{
			NetworkAvatar.AddCustomStat(ECustomStat.CooldownRecoverySpeed, -cooldownSpeedByLevel[LevelToIdx(oldLevel)]);
			NetworkAvatar.AddCustomStat(ECustomStat.CooldownRecoverySpeed, cooldownSpeedByLevel[LevelToIdx(newLevel)]);
		}
	}
}
