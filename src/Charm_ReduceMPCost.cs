/*
 * While enabled, this charm looks at the inventory slot directly to its left and, if a magic charm
 * sits there, lowers that charm's AdditionalCost by a percentage that depends on this charm's
 * level. Every refresh first undoes the previous reduction through ClearMagic and then applies a
 * fresh one through SearchMagic. The remembered charm and percent are the shared state that lets
 * it take back exactly what it applied. It also shows the neighbour's spell icon as a sub-icon,
 * and a connection marker while the left slot lacks a magic charm.
 */
using UnityEngine;

public class Charm_ReduceMPCost : Charm_Basic
{
    /// <summary>
    /// Percent per level index, read with SafeRandomAccess so that an out-of-range index does not
    /// throw; the defaults are 10, 20 and 30.
    /// </summary>
    public int[] reducePercentByLevel = new int[] { 10, 20, 30 };
    
    /// <summary>
    /// Target of the active reduction, kept so that ClearMagic undoes it on the same charm even if
    /// the slot contents have changed since.
    /// </summary>
    private Charm_Magic currentMagicCharm = null;
    private bool reduceActivated = false;
    private int reducedPercent = 0;
    
    public Sprite magicCharmIconSprite;
    
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // Paired with the -1 in OnDisabledEffect so the stat stays balanced across enable and
        // disable cycles.
        NetworkAvatar.AddCustomStatUnsafe("RAYETSTARFRAGMENT", 1);
    }
    
    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        // Clearing before searching keeps a refresh from stacking a second reduction on the same
        // neighbour.
        ClearMagic();
        SearchMagic();
    }
    
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        ClearMagic();
        NetworkAvatar.AddCustomStatUnsafe("RAYETSTARFRAGMENT", -1);
    }
    
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueText;
        if (!showAllLevel)
        {
            // The format "+0;-#" turns 20 into "+20" and -5 into "-5"; the caller appends "%".
            valueText = reducePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            // The first and maxLevel entries are joined with an arrow, and only the first carries
            // a sign, e.g. "+10→30".
            valueText = reducePercentByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" +
                        reducePercentByLevel.SafeRandomAccess(maxLevel).ToString();
        }
        
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("VALUE", valueText + "%", GetPositiveColor(virtualLevelOffset)),
        };
    }
    
    private void SearchMagic()
    {
        if (!IsEffectEnabled)
            return;

        // The left neighbour is the same row at column XIdx - 1.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition(this.Item.XIdx - 1, this.Item.YIdx));

        if (item != null)
        {
            if (item.Charm is Charm_Magic magicCharm)
            {
                currentMagicCharm = magicCharm;
                reduceActivated = true;
                
                reducedPercent = reducePercentByLevel.SafeRandomAccess(CurrentLevelToIdx());

                // The cost is lowered by the stored percent, e.g. level index 1 takes 20 off
                // AdditionalCost; ClearMagic adds the same amount back.
                currentMagicCharm.AdditionalCost -= reducedPercent;
            }
        }
        
        // The ping is updated whether or not a magic charm was found.
        Inventory.UpdatePing(Item.Position);
    }
    
    private void ClearMagic()
    {
        if (!reduceActivated)
            return;

        reduceActivated = false;
        
        // This restores the stored amount rather than a fresh table lookup, so a level change in
        // between cannot leave a residue.
        currentMagicCharm.AdditionalCost += reducedPercent;

        reducedPercent = 0;
        currentMagicCharm = null;
    }
    
    public override CharmConnectionData[] GetConnectedCharmPositions()
    {
        if (!IsEffectEnabled)
            return null;
        
        // A marker pointing at the left slot is returned only while that slot lacks a magic charm;
        // the result is null when the slot is satisfied or the effect is off.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(this.Item.XIdx - 1), this.Item.YIdx));
        if (item != null && item.Charm is Charm_Magic)
        {
            return null;
        }
        else
        {
            return new CharmConnectionData[] { new CharmConnectionData(magicCharmIconSprite, new Vector2Int(this.Item.XIdx - 1, (int)this.Item.YIdx)) };
        }
    }
    
    public override int GetSubIconCount()
    {
        return 1;
    }
    
    public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
    {
        if (!isInstance)
            return null;
            
        if (!NetworkAvatar)
            return null;
                    
        // The slot is looked up from the given pos rather than this item's position, so the icon
        // follows wherever the charm is drawn.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition(pos.x - 1, pos.y));
        if (item != null)
        {
            if (item.Charm is Charm_Magic magicCharm)
            {
                        return magicCharm.ContainedMagic.icon;
            }
        }
        
        return null;
    }
    
    public override Vector2 GetSubIconImageOffset(int index)
    {
        return new Vector2(4, -4);
    }
}
