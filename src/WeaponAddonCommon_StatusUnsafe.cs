/*
 * Uses the same add-on-enable, subtract-on-disable scheme as WeaponAddonCommon_Status, but stats
 * are keyed by string through AddCustomStatUnsafe.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAddonCommon_StatusUnsafe : WeaponAddon
{
	[System.Serializable]
	public class Stat
	{
		public string statId = "NEGOTIATION";
		public int value = 10;
	}

	public Stat[] status = new Stat[0];

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		foreach (Stat stat in status)
		{
			// Each entry adds its value to the stat named statId. Disable applies -value to the
			// same name.
			parent.Networkowner.unitAvatar.AddCustomStatUnsafe(stat.statId, stat.value);
		}
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		foreach (Stat stat in status)
		{
			parent.Networkowner.unitAvatar.AddCustomStatUnsafe(stat.statId, -stat.value);
		}
	}

	public override Loc.KeywordValue[] BuildKeywords()
	{
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>();

		for (int i = 0; i < status.Length; i++)
		{
			// Only the values become keywords, named VAL0, VAL1 and so on by position. Stat names
			// are not exported.
			list.Add(new Loc.KeywordValue($"VAL{i}", status[i].value.ToString()));
		}

		return list.ToArray();
	}
}
