/*
 * A status charm that raises the owner's drop bonus for one item semantic by semanticDropWeight
 * while its effect is enabled. It removes the same amount when disabled. The tooltip shows that
 * weight multiplied by a shared per-unit drop percent.
 */
using UnityEngine;
using Mirror;


public class Charm_MagicianCoin : Charm_StatusInstance
{
    public LocalizedString          semanticName = new LocalizedString("ItemType_Charm_Magic");
    public string                   semantic = "GRIMOIRE";
    public int                      semanticDropWeight = 2;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("ITEM_TYPE", semanticName.ToString()),
            new Loc.KeywordValue("DROP_PERCENT", (semanticDropWeight * KeywordDatabase.GetConstValue("adaptiveItemDropUnitPercent", true)).ToString())
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.Inventory.AddItemDropBonusBySemantic(semantic, semanticDropWeight);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // Subtracting the same weight undoes the enable step, so an enable and disable pair leaves
        // the net drop bonus unchanged.
        NetworkAvatar.Inventory.AddItemDropBonusBySemantic(semantic, -semanticDropWeight);
    }
}
