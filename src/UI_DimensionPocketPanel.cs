using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dimension pocket at the starting fountain: the items a player keeps for the next run. A
/// pocket of level L holds items whose capacities (GetCapacity of their rarity) add up to at most
/// L. Each item in the pocket and each offered charm shows as a choice (a copy of choicePrefab under
/// content, named after the item, "Pocket " first for one in the pocket): clicking a pocket item takes it out, clicking a charm puts it in
/// if it fits. Closing hands the pocket's items to the action given at Open.
/// </summary>
public class UI_DimensionPocketPanel : UIBase
{
    public Button choicePrefab;
    public Transform content;

    private PlayerAvatar avatar;
    private int level;
    private List<ItemMetadata> items = new List<ItemMetadata>();
    private List<ItemMetadata> charms = new List<ItemMetadata>();
    private Action<PlayerAvatar, List<ItemMetadata>> onClosed;

    public static int GetCapacity(EItemRarity rarity)
    {
        return (int)rarity + 1;
    }

    public void Open(PlayerAvatar avatar, int level, List<ItemMetadata> items, List<ItemMetadata> charms, Action<PlayerAvatar, List<ItemMetadata>> onClosed)
    {
        this.avatar = avatar;
        this.level = level;
        this.items = items;
        this.charms = charms;
        this.onClosed = onClosed;
        Open();
    }

    public override void OnOpened()
    {
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        foreach (ItemMetadata item in items)
        {
            AddChoice("Pocket " + Name(item), () => items.Remove(item));
        }
        foreach (ItemMetadata charm in charms)
        {
            AddChoice(Name(charm), () =>
            {
                if (!items.Exists(item => item.entityID == charm.entityID) && UsedCapacity() + Capacity(charm) <= level)
                {
                    items.Add(charm);
                }
            });
        }
    }

    public override void OnClosed()
    {
        onClosed?.Invoke(avatar, items);
        onClosed = null;
    }

    private void AddChoice(string name, Action onClick)
    {
        Button choice = Instantiate(choicePrefab, content);
        choice.name = name;
        choice.onClick.AddListener(() =>
        {
            onClick();
            OnOpened();
        });
    }

    private static string Name(ItemMetadata item)
    {
        return ItemDatabase.FindItemById(item.entityID).name;
    }

    private int UsedCapacity()
    {
        int used = 0;
        foreach (ItemMetadata item in items)
        {
            used += Capacity(item);
        }
        return used;
    }

    private static int Capacity(ItemMetadata item)
    {
        return GetCapacity(ItemDatabase.FindItemById(item.entityID).rarity);
    }
}
