/*
 * Scales the knockback force of normal direct attacks by a fixed factor while the charm is active.
 * It hooks the avatar's before-attack event when enabled and unhooks it when disabled.
 */
using UnityEngine;

public class Charm_IncreaseDirectAttackExternalForce : Charm_Basic
{
	/// <summary>
	/// This is a multiplier, not an addition. The tooltip shows it as "+1.5", and it does not
	/// change with level.
	/// </summary>
	public float externalForceBonus = 1.5f;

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

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("FORCE", externalForceBonus.ToString("+0.#;-#"), GetPositiveColor(virtualLevelOffset))
		};
	}

	private void OnAttackUnitBeforeOperation(UnitAvatar target, DamageInstance damage)
	{
		// Other damage types and damage sources keep their force unchanged.
		if (damage.damageType == EDamageType.Normal && damage.fromType == EDamageFromType.DirectAttack)
		{
			damage.externalForcePower *= externalForceBonus;
		}
	}
}
