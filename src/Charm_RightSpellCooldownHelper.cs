/*
 * While enabled, this charm looks at the inventory slot directly to its right and, if a magic
 * charm sits there, raises that charm's AdditionalcooldownRecoverySpeed by a level-dependent
 * percent. On each refresh, ClearMagic first returns the previous boost and SearchMagic then
 * applies a new one. The stored charm and percent let the boost be undone exactly. It also draws
 * the neighbour's spell icon as a sub-icon, and a connection marker while the right slot has no
 * magic charm.
 */
using UnityEngine;

public class Charm_RightSpellCooldownHelper : Charm_Basic
{
    /// <summary>
    /// Recovery percent per level index, read with SafeRandomAccess.
    /// </summary>
    public int[] cooldownRecoveryByLevel = new int[] { 30, 60, 100 };
    
    /// <summary>
    /// This, with helperActivated and helpPercent, records the boost currently applied so that
    /// ClearMagic can undo it on the same charm.
    /// </summary>
    private Charm_Magic currentMagicCharm = null;
    private bool helperActivated = false;
    private int helpPercent = 0;
    
    public Sprite magicCharmIconSprite;
    
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }
    
    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        // Clearing before searching keeps a refresh from applying the boost twice.
        ClearMagic();
        SearchMagic();
    }
    
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        ClearMagic();
    }
    
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueText;
        if (!showAllLevel)
        {
            // "+0;-#" formats 60 as "+60"; the "%" is appended below.
            valueText = cooldownRecoveryByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            valueText = cooldownRecoveryByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" +
                        cooldownRecoveryByLevel.SafeRandomAccess(maxLevel).ToString();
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

        // The right neighbour is the same row at column XIdx + 1.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition(this.Item.XIdx + 1, this.Item.YIdx));

        if (item != null)
        {
            if (item.Charm is Charm_Magic magicCharm)
            {
                currentMagicCharm = magicCharm;
                helperActivated = true;
                
                helpPercent = cooldownRecoveryByLevel.SafeRandomAccess(CurrentLevelToIdx());

                // Example: at level index 2, 100 is added to the neighbour's recovery speed and
                // later subtracted in ClearMagic.
                currentMagicCharm.AdditionalcooldownRecoverySpeed += helpPercent;
            }
        }
        
        // The ping is refreshed even when no magic charm is adjacent.
        Inventory.UpdatePing(Item.Position);
    }
    
    private void ClearMagic()
    {
        if (!helperActivated)
            return;

        helperActivated = false;
        
        // This subtracts the stored percent, not the current level's value, so a level change in
        // between cannot leave a residue.
        currentMagicCharm.AdditionalcooldownRecoverySpeed -= helpPercent;

        helpPercent = 0;
        currentMagicCharm = null;
    }
    
    public override CharmConnectionData[] GetConnectedCharmPositions()
    {
        if (!IsEffectEnabled)
            return null;
        
        // A marker for the right slot is returned only while it lacks a magic charm; otherwise, or
        // when the effect is off, the result is null.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition(this.Item.XIdx + 1, this.Item.YIdx));
        if (item != null && item.Charm is Charm_Magic)
        {
            return null;
        }
        else
        {
            return new CharmConnectionData[] { new CharmConnectionData(magicCharmIconSprite, new Vector2Int(this.Item.XIdx + 1, (int)this.Item.YIdx)) };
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
                    
        // The neighbour is found relative to the given pos, not this item's own position.
        NewItemOwnInstance item = NetworkAvatar.Inventory.FindItem(new ItemPosition(pos.x + 1, pos.y));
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
