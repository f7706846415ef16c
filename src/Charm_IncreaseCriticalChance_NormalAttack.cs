/// <summary>
/// Adds a per-level bonus to the critical chance of the avatar's direct attacks. Instead of
/// changing a stat, enabling subscribes OnAttackTarget to the avatar's before-attack event and
/// disabling unsubscribes it. The handler reads the current level on every hit, so no level-change
/// override is needed. For example, a living attacker at index 2 adds 8 to the damage's critical
/// chance percent. Other damage sources, and attacks while the avatar is dead, get no bonus.
/// </summary>
public class Charm_IncreaseCriticalChance_NormalAttack : Charm_Basic
{
	public float[] criticalBonusPercentByLevel = new float[5] { 2f, 4f, 8f, 14f, 20f };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = criticalBonusPercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = criticalBonusPercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += criticalBonusPercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("CRITICAL", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation += OnAttackTarget;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation -= OnAttackTarget;
	}

	private void OnAttackTarget(UnitAvatar target, DamageInstance damage)
	{
		if (!NetworkAvatar.IsDead && damage.fromType == EDamageFromType.DirectAttack)
		{
			int idx = CurrentLevelToIdx();
			damage.criticalChancePercent += criticalBonusPercentByLevel[idx];
		}
	}
}
