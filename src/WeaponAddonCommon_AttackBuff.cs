/*
 * While enabled, listens to the owner's OnAttackUnit. On each direct hit, it may give buffPrefab
 * to the owner's own avatar, optionally flashing the HUD.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonCommon_AttackBuff : WeaponAddon
{
	public CharacterBuff buffPrefab;
	public float buffPercent = 100f;
	public bool hudFlashWhenBuffed = true;

	public override Loc.KeywordValue[] BuildKeywords()
	{
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>(base.BuildKeywords());
		list.Add(new Loc.KeywordValue("PERCENT", buffPercent.ToString()));
		return list.ToArray();
	}

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.Networkowner.unitAvatar.OnAttackUnit += InflictDebuff;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.Networkowner.unitAvatar.OnAttackUnit -= InflictDebuff;
	}

	void InflictDebuff(UnitAvatar avatar, DamageInstance instance)
	{
		// Random.Range with floats includes both ends, so a buffPercent of 100 passes every roll.
		// The struck unit is not used; the buff goes to the owner.
		if (parent.Networkowner.unitAvatar && instance.fromType == EDamageFromType.DirectAttack && Random.Range(0.0f, 100.0f) <= buffPercent)
		{
			parent.Networkowner.unitAvatar.ApplyBuff<CharacterBuff>(buffPrefab, 1.0f,null, hudFlashWhenBuffed);
		}
	}
}
