/*
 * Raises damage against units at full health by a level-based percentage, through the avatar's
 * pre-damage attack event while the effect is enabled.
 */
using Mirror;
using UnityEngine;

public class Charm_FirstAttackBonusDamage : Charm_Basic
{
	public float[] damageBonusByLevel = new float[4] { 10f, 14f, 17.5f, 20f };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = ArrayExtensions.SafeRandomAccess(damageBonusByLevel, LevelToIdx(level)).ToString("+0.#;-#");
		}
		else
		{
			// Only the first figure is signed, giving text like "+10→20".
			text = ArrayExtensions.SafeRandomAccess(damageBonusByLevel, 0).ToString("+0.#;-#") + "→" + ArrayExtensions.SafeRandomAccess(damageBonusByLevel, maxLevel).ToString("0.#");
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("DAMAGE", text, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation += OnAttackUnitBeforeOperation;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation -= OnAttackUnitBeforeOperation;
	}

	private void OnAttackUnitBeforeOperation(UnitAvatar target, DamageInstance damage)
	{
		if (!NetworkAvatar.IsDead && target.monsterType != EMonsterType.Dummy && target.HpRatio >= 1f)
		{
			// Adds a percentage of the base damage. For example, 50 damage at level index 2
			// becomes 50 + 50×17.5/100 = 58.75. Dummy targets, and attacks while the owner is
			// dead, get no bonus.
			damage.damage += damage.damage * ArrayExtensions.SafeRandomAccess(damageBonusByLevel, CurrentLevelToIdx()) / 100f;
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
