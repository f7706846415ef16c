/*
 * Applies a list of enum-keyed custom stat changes to the owner while the addon is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonCommon_Status : WeaponAddon
{
	[System.Serializable]
	public class Stat
	{
		public ECustomStat statId = ECustomStat.AttackSpeed;
		public int value;
	}

	public Stat[] status = new Stat[0];

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		foreach(Stat stat in status)
		{
			parent.Networkowner.unitAvatar.AddCustomStat(stat.statId, stat.value);
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		foreach (Stat stat in status)
		{
			// Subtracts exactly what enable added, so a stat returns to its old value only if the
			// entries are unchanged in between.
			parent.Networkowner.unitAvatar.AddCustomStat(stat.statId, -stat.value);
		}
	}
	
	public override Loc.KeywordValue[] BuildKeywords()
	{
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>();
		
		for (int i = 0; i < status.Length; i++)
		{
			// Keywords are named by position: two entries give VAL0 and VAL1, each holding that
			// entry's value.
			list.Add(new Loc.KeywordValue($"VAL{i}", status[i].value.ToString()));
		}

		return list.ToArray();
	}
}
