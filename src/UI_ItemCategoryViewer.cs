/*
 * Shows up to one pooled category element per category of a target item. Each element gets the
 * inventory's current count for that category and the combo effect the inventory last applied.
 * Initialize hides the whole pool first, then activates elements in category order; categories
 * beyond the pool size get no element. Clear hides the pool, while Open and Close toggle the
 * viewer's own object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemCategoryViewer : MonoBehaviour
{
    public UI_ItemCategoryElement[] pool = new UI_ItemCategoryElement[0];
    public VerticalLayoutGroup verticalLayoutGroup;
    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public void Initialize(ItemEntity targetItem, GridInventory inventory, bool expectAddition, bool uniquePair, HashSet<string> containedDetailKeywords)
    {
        foreach (var element in pool)
        {
            element.gameObject.SetActive(false);
        }

        int limitQuantity = 0;
        if (DungeonManager.Instance)
        {
            DungeonManager.Instance.hardModeEnvironment.TryGetValue("OVERLAPITEMCOMBO", out limitQuantity);
        }
        HashSet<int> overlapAdditionCount = new HashSet<int>();


        List<string> categories = targetItem.categories;
        if (categories.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < categories.Count; ++i)
        {
            if (i >= pool.Length)
            {
                continue;
            }

            int currentCount = 0;

            // Unless expectAddition is already false, the scan looks for the target item itself in
            // the inventory as a charm with Charm_Basic. It counts only when that charm's effect
            // is unique or uniquePair is set, and a hit clears expectAddition. The flag lives
            // across the category loop, so once cleared it stays false for later categories.
            if (inventory)
            {
                foreach (var item in inventory.inventoryMatrix.Values)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    ItemEntity entity = ItemDatabase.FindItemById(item.EntityID);
                    if (!entity)
                    {
                        continue;
                    }
                    if (!expectAddition)
                    {
                        break;
                    }
                    if (entity.type != EItemType.Charm)
                    {
                        continue;
                    }
                    if (!entity.resourcePrefab)
                    {
                        continue;
                    }
                    if (!entity.resourcePrefab.TryGetComponent<Charm_Basic>(out var charm))
                    {
                        continue;
                    }
                    if (!charm.isUniqueEffect && !uniquePair)
                    {
                        continue;
                    }

                    if (entity != targetItem)
                    {
                        continue;
                    }
                    expectAddition = false;
                    break;
                }


                // The shown count is the inventory's tracked set count for this category, or 0
                // when the category has no entry or there is no inventory.
                if (inventory.currentSetEffectCount.TryGetValue(categories[i], out int actualCount))
                {
                    currentCount = actualCount;
                }
            }

            if (expectAddition && overlapAdditionCount.Contains(targetItem.id))
            {
                expectAddition = false;
            }

            // A null combo effect makes the element fall back to the category's prefab. Without an
            // inventory, the avatar passed is null too.
            ComboEffectBase comboEffect = ((inventory && inventory.lastAppliedComboEffects.TryGetValue(categories[i], out var effect)) ? effect : null);
            pool[i].gameObject.SetActive(true);
            pool[i].Initialize(categories[i], inventory ? inventory.UnitAvatar : default, comboEffect, currentCount, expectAddition, containedDetailKeywords);
        }
    }

    public void Clear()
    {
        foreach (var element in pool)
        {
            element.gameObject.SetActive(false);
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
