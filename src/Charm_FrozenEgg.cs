/*
 * Adds critical chance to the avatar's ice damage before that damage is processed, while the
 * effect is enabled. The bonus is a flat percent per level added straight onto the damage
 * instance.
 */
using static Loc;
using UnityEngine;

public class Charm_FrozenEgg : Charm_StatusInstance
{
	public int[] criticalChanceByLevel = new int[4] { 5, 10, 15, 20 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			// "+0;-#" prints 5 as "+5", and the range form gives "+5→20".
			text = criticalChanceByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			text = criticalChanceByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + criticalChanceByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("CHANCE", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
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
		// Only damage of the ice elemental type gets the bonus, for example +15 at index 2.
		if (!NetworkAvatar.IsDead && damage.IsSameElementalType(EDamageElementalType.Ice))
		{
			damage.criticalChancePercent += criticalChanceByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		}
	}
}
