/*
 * On each special attack by the weapon's owner, rolls debuffPercent to apply debuffPrefab to the
 * victim, with the owner as the source.
 */
using UnityEngine;

public class WeaponAddonCommon_SpecialAttackDebuff : WeaponAddonCommon_Status
{
	public CharacterDebuff debuffPrefab;
	public float debuffPercent = 100f;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.Networkowner.OnSpecialAttack += InflictDebuff;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.Networkowner.OnSpecialAttack -= InflictDebuff;
	}

	void InflictDebuff(CombatBehaviour victim, DamageInstance instance, ProjectileBase projectile)
	{
		if (victim)
		{
			UnitAvatar avatar = victim as UnitAvatar;
			// Unlike the OnAttackUnit addons, this makes no direct-attack check. Victims that are
			// not a UnitAvatar, are dead, or are flagged ignoreDebuff are skipped.
			if (avatar && !avatar.IsDead && !instance.ignoreDebuff && Random.Range(0.0f, 100.0f) <= debuffPercent)
			{
				avatar.ApplyDebuff(debuffPrefab, parent.Networkowner.unitAvatar);
			}
		}
	}
}
