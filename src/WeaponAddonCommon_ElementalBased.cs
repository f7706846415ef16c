/*
 * Adds unsafe stat entries like its base class and extends the effect text with an element tag and
 * a decreased-damage percent. It subscribes to no events itself.
 */
using System.Collections.Generic;

public class WeaponAddonCommon_ElementalBased : WeaponAddonCommon_StatusUnsafe
{
	public EDamageElementalType elementalType = EDamageElementalType.Fire;
	public int decreasedDamagePercent = 20;

	public override Loc.KeywordValue[] BuildKeywords()
	{
		Loc.KeywordValue[] baseKeywords = base.BuildKeywords();
		List<Loc.KeywordValue> list = new List<Loc.KeywordValue>();
		// A null base result is tolerated by starting from an empty list.
		if (baseKeywords != null)
			list.AddRange(baseKeywords);
		list.Add(new Loc.KeywordValue("ELEMENTAL", $"<tag={elementalType}Damage>"));
		list.Add(new Loc.KeywordValue("DECREASED_PERCENT", decreasedDamagePercent.ToString()));
		return list.ToArray();
	}
}
