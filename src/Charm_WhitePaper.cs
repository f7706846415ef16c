/*
 * Copies item categories that this charm's left and right neighbours in the same inventory row
 * both carry. SearchCategory counts each category once per neighbouring charm and puts those
 * reaching match into assignedCategory. That set is synced and is what GetItemCategory returns, so
 * the charm then reports those categories as its own. The set is rebuilt from scratch on each
 * set-effect refresh and when the effect is disabled, and every change on the server asks the
 * owning client to redraw item icons. GetSubIconImage repeats the same count for a given position
 * to pick the icon to draw.
 */
using SteamworksHeathenUnofficial.SteamworksNative;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Mirror;

public class Charm_WhitePaper : Charm_StatusInstance
{
    /// <summary>
    /// Per-category neighbour counts from the last search; emptied before each search so the counts
    /// do not accumulate.
    /// </summary>
    public Dictionary<string, int> searchedCategory = new Dictionary<string, int>();

    public readonly SyncHashSet<string> assignedCategory = new SyncHashSet<string>();

    /// <summary>
    /// With two neighbours and the default of 2, left {Fire, Ice} and right {Fire} assign Fire but
    /// not Ice.
    /// </summary>
    public int match = 2;

    void Awake()
    {
        // Registered in Awake and removed in OnDestroy, so changes are observed for the object's
        // whole lifetime.
        assignedCategory.Callback += OnAssignedCategoryChanged;
    }

    void OnDestroy()
    {
        assignedCategory.Callback -= OnAssignedCategoryChanged;
    }

    public override IEnumerable<string> GetItemCategory()
    {
        return assignedCategory;
    }

    public override int GetSubIconCount()
    {
        return 1;
    }

    /// <summary>
    /// Computed from the position argument rather than the item's stored slot; returns null for
    /// non-instance views, without an inventory, or when no category qualifies.
    /// </summary>
    public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
    {
        if (!isInstance)
        {
            return null;
        }

        if (!NetworkAvatar || !NetworkAvatar.Inventory)
        {
            return null;
        }

        NewItemOwnInstance next = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(pos.x + 1), pos.y));
        NewItemOwnInstance prev = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(pos.x - 1), pos.y));

        Dictionary<string, int> search = new Dictionary<string, int>();
        List<NewItemOwnInstance> targetItems = new List<NewItemOwnInstance>();
        if (next != null) targetItems.Add(next);
        if (prev != null) targetItems.Add(prev);

        foreach (var value in targetItems)
        {
            var effect = value.Charm;

            if (effect)
            {
                // A neighbour of this same charm type contributes its own assigned categories,
                // since GetItemCategory is virtual.
                foreach (var category in effect.GetItemCategory())
                {
                    if (!search.ContainsKey(category))
                    {
                        search[category] = 1;
                    }
                    else
                    {
                        search[category]++;
                    }
                }
            }
        }

        // The first qualifying category, in dictionary enumeration order, that is found in the
        // database supplies the icon.
        foreach (var stack in search)
        {
            if (stack.Value >= match)
            {
                ItemCategoryEntity ic = ItemDatabase.FindItemCategory(stack.Key);
                if (ic)
                    return ic.categoryIcon;
            }
        }
        return null;
    }

    public override void OnPreSetEffectRefreshed()
    {
        base.OnPreSetEffectRefreshed();

        // Clearing before searching makes the result reflect only the current neighbours.
        ClearCategory();
        SearchCategory();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        ClearCategory();
        SearchCategory();
    }

    void SearchCategory()
    {
        List<NewItemOwnInstance> targetItems = new List<NewItemOwnInstance>();
        // Looks at the slots one column to each side of this item in its row; empty slots return
        // null and are skipped.
        NewItemOwnInstance next = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(Item.XIdx + 1), Item.YIdx));
        NewItemOwnInstance prev = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(Item.XIdx - 1), Item.YIdx));
        if (next != null) targetItems.Add(next);
        if (prev != null) targetItems.Add(prev);

        foreach (var value in targetItems)
        {
            var effect = value.Charm;

            if (effect)
            {
                foreach (var category in effect.GetItemCategory())
                {
                    if (!searchedCategory.ContainsKey(category))
                    {
                        searchedCategory[category] = 1;
                    }
                    else
                    {
                        searchedCategory[category]++;
                    }
                }
            }
        }

        foreach (var stack in searchedCategory)
        {
            if (stack.Value >= match)
            {
                assignedCategory.Add(stack.Key);
            }
        }
    }

    void ClearCategory()
    {
        searchedCategory.Clear();
        assignedCategory.Clear();
    }

    void OnAssignedCategoryChanged(SyncSet<string>.Operation op, string item)
    {
        // Only the server notifies, and only when the avatar has a client connection to target.
        if (isServer)
        {
            if (NetworkAvatar && NetworkAvatar.connectionToClient != null)
            {
                TargetItemIconDirty(NetworkAvatar.connectionToClient);
            }
        }
    }
}
