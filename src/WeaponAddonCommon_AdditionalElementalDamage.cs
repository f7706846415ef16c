/*
 * Adds an extra hit of a chosen element each time the parent weapon's owner lands a direct basic,
 * dash or special attack. Enabling first applies the base status entries, then subscribes the
 * three handlers to the owner's attack events; disabling unsubscribes them. Each handler scales
 * the owner's statId stat by a percent, compounds the weapon, attack-kind and final damage
 * bonuses, and applies a new damage instance at the original hit point.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonCommon_AdditionalElementalDamage : WeaponAddonCommon_Status
{
	public override Loc.KeywordValue[] BuildKeywords()
	{
		// Keeps the base VAL keywords and appends STAT, PERCENT and ELEMENTAL for the effect text.
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>(base.BuildKeywords());
		list.Add(new Loc.KeywordValue("STAT", $"<tag={statId}>"));
		list.Add(new Loc.KeywordValue("PERCENT", additionalDamagePercent.ToString()));
		list.Add(new Loc.KeywordValue("ELEMENTAL", $"<tag={elementalType}Damage>"));
		return list.ToArray();
	}

	public ECustomStat statId = ECustomStat.FireDamage;
	public EDamageElementalType elementalType = EDamageElementalType.Fire;
	public int additionalDamagePercent = 20;
	public string damageId = "Weapon_AdditionalElementalDamage_Fire";

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.Networkowner.OnBasicAttack += OnBasicAttackUnit;
		parent.Networkowner.OnDashAttack += OnDashAttackUnit;
		parent.Networkowner.OnSpecialAttack += OnSpecialAttackUnit;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.Networkowner.OnBasicAttack -= OnBasicAttackUnit;
		parent.Networkowner.OnDashAttack -= OnDashAttackUnit;
		parent.Networkowner.OnSpecialAttack -= OnSpecialAttackUnit;
	}

	void OnBasicAttackUnit(CombatBehaviour avatar, DamageInstance instance, ProjectileBase projectile)
	{
		// Hits from any other origin are ignored.
		if (instance.fromType == EDamageFromType.DirectAttack)
		{
			UnitAvatar unitAvatar = parent.Networkowner.unitAvatar;
			int customStat = unitAvatar.GetCustomStat(statId);
			int customStatUnsafe = unitAvatar.GetCustomStatUnsafe("ADDITIONALELEMENTALDAMAGEBONUS");
			// Only basic attacks add the ADDITIONALELEMENTALDAMAGEBONUS stat to the base percent.
			// The dash and special handlers use additionalDamagePercent alone.
			int damagePercent = additionalDamagePercent + customStatUnsafe;
            float bonusDamage = (float)customStat * (float)damagePercent / 100f;
			if (projectile)
				bonusDamage *= projectile.swingMultiplier;
			// Each bonus multiplies the running total, not the base. For example, stat 50 at
			// 20+10=30% gives 15. A swing multiplier of 1.2 makes it 18, a 10% weapon bonus 19.8,
			// a 0% basic bonus keeps 19.8, and a 50% final bonus gives 29.7.
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			// Reuses the source hit's point, target factions and damage type, so the extra damage
			// lands where and on whom the original did. It is then tagged with this addon's
			// element.
			DamageInstance damage = DamageInstance.GetDamage(unitAvatar, damageId, instance.damagePoint, instance.targetFactionLayers, bonusDamage, instance.damageType);
			damage.elementalType = elementalType;
			avatar.ApplyDamage(damage);
		}
	}
	void OnDashAttackUnit(CombatBehaviour avatar, DamageInstance instance, ProjectileBase projectile)
	{
		if (instance.fromType == EDamageFromType.DirectAttack)
		{
			UnitAvatar unitAvatar = parent.Networkowner.unitAvatar;
			// Same pipeline as the basic handler, with the dash bonus stat in the middle step.
			float bonusDamage = (float)unitAvatar.GetCustomStat(statId) * (float)additionalDamagePercent / 100f;
			if (projectile)
				bonusDamage *= projectile.swingMultiplier;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.DashAttackDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			DamageInstance damage = DamageInstance.GetDamage(unitAvatar, damageId, instance.damagePoint, instance.targetFactionLayers, bonusDamage, instance.damageType);
			damage.elementalType = elementalType;
			avatar.ApplyDamage(damage);
		}
	}

	void OnSpecialAttackUnit(CombatBehaviour avatar, DamageInstance instance, ProjectileBase projectile)
	{
		if (instance.fromType == EDamageFromType.DirectAttack)
		{
			UnitAvatar unitAvatar = parent.Networkowner.unitAvatar;
			// Same pipeline, with the special-attack bonus stat in the middle step.
			float bonusDamage = (float)unitAvatar.GetCustomStat(statId) * (float)additionalDamagePercent / 100f;
			if (projectile)
				bonusDamage *= projectile.swingMultiplier;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus) / 100f;
			bonusDamage += bonusDamage * (float)unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			DamageInstance damage = DamageInstance.GetDamage(unitAvatar, damageId, instance.damagePoint, instance.targetFactionLayers, bonusDamage, instance.damageType);
			damage.elementalType = elementalType;
			avatar.ApplyDamage(damage);
		}
	}
}
