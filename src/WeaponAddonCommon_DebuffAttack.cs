/*
 * While enabled, subscribes to the owner's OnAttackUnit. On direct hits, it rolls debuffPercent to
 * apply debuffPrefab to the struck unit, with the owner as the source. The base stat entries are
 * added as well.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonCommon_DebuffAttack : WeaponAddonCommon_Status
{
	public CharacterDebuff debuffPrefab;
	public float debuffPercent = 100f;
	public string debuffKeywordName = "Debuff_Wound";

	public override Loc.KeywordValue[] BuildKeywords()
	{
		KeywordDatabase.GetEntity(debuffKeywordName);
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>(base.BuildKeywords());
		list.Add(new Loc.KeywordValue("PERCENT", debuffPercent.ToString()));
		// DEBUFF becomes a tag naming debuffKeywordName for the effect text.
		list.Add(new Loc.KeywordValue("DEBUFF", $"<tag={debuffKeywordName}>"));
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
		// Skips missing targets and hits flagged ignoreDebuff. At 100, every remaining direct hit
		// applies the debuff.
		if (avatar && instance.fromType == EDamageFromType.DirectAttack && !instance.ignoreDebuff && Random.Range(0.0f, 100.0f) <= debuffPercent)
		{
			avatar.ApplyDebuff(debuffPrefab, parent.Networkowner.unitAvatar);
		}
	}
}
