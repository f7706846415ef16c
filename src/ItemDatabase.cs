using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Items by id, item categories by id, and the item rules read with them from
/// Resources/Data/Items.xml: stack sizes per type, identify costs per rarity and the
/// negotiation price steps. Also the rarity colours. An item without a nameKey uses its display
/// name as its text key (Loc gives a key it lacks back as is).
/// </summary>
public static class ItemDatabase
{
    public static readonly Color CommonColor = new Color(0.8f, 0.8f, 0.8f, 1f);
    public static readonly Color UncommonColor = new Color(0.35f, 0.8f, 0.35f, 1f);
    public static readonly Color RareColor = new Color(0.3f, 0.55f, 1f, 1f);
    public static readonly Color LegendColor = new Color(1f, 0.6f, 0.15f, 1f);
    public static readonly Color EternalColor = new Color(0.85f, 0.3f, 1f, 1f);

    private static readonly Dictionary<int, ItemEntity> items = new Dictionary<int, ItemEntity>();
    private static readonly Dictionary<string, ItemCategoryEntity> categories = new Dictionary<string, ItemCategoryEntity>();
    private static readonly Dictionary<EItemType, sbyte> maxStacks = new Dictionary<EItemType, sbyte>();
    private static readonly Dictionary<EItemRarity, int> identifyCosts = new Dictionary<EItemRarity, int>();
    private static float negoStep, negoBuyMin, negoSellBase;

    public static int Count => items.Count;

    public static void Initialize()
    {
        XElement root = DatabaseFile.Load("Items");
        foreach (XElement e in root.Elements("Category"))
        {
            ItemCategoryEntity category = DatabaseFile.Create<ItemCategoryEntity>(e);
            category.id = (string)e.Attribute("id");
            category.categoryName = new LocalizedString((string)e.Attribute("categoryName") ?? category.id);
            category.comboEffectPrefab = DatabaseFile.Prefab(e, "comboEffectPrefab");
            categories[category.id] = category;
            Resources.Register("ItemCategory/" + category.id, category);
        }
        foreach (XElement e in root.Elements("Item"))
        {
            ItemEntity item = DatabaseFile.Create<ItemEntity>(e);
            item.id = (int)e.Attribute("id");
            item.Name = (string)e.Attribute("displayName") ?? item.name;
            item.aName = new LocalizedString((string)e.Attribute("nameKey") ?? item.Name);
            item.aFlavorText = new LocalizedString((string)e.Attribute("flavorKey") ?? "");
            item.type = DatabaseFile.Enum(e, "type", EItemType.Charm);
            item.rarity = DatabaseFile.Enum(e, "rarity", EItemRarity.Common);
            item.itemBehaviour = DatabaseFile.Enum(e, "behaviour", ItemEntity.EItemBehaviour.Normal);
            item.categories.AddRange(DatabaseFile.List(e, "categories"));
            item.isDual = (bool?)e.Attribute("isDual") ?? false;
            item.cannotThrow = (bool?)e.Attribute("cannotThrow") ?? false;
            item.isDestroyedOnDiscard = (bool?)e.Attribute("isDestroyedOnDiscard") ?? false;
            item.cannotBeReward = (bool?)e.Attribute("cannotBeReward") ?? false;
            item.resourcePrefab = DatabaseFile.Prefab(e, "prefab");
            items[item.id] = item;
        }
        foreach (XElement e in root.Elements("Stack"))
        {
            maxStacks[DatabaseFile.Enum(e, "type", EItemType.Potion)] = (sbyte)(int)e.Attribute("max");
        }
        foreach (XElement e in root.Elements("IdentifyCost"))
        {
            identifyCosts[DatabaseFile.Enum(e, "rarity", EItemRarity.Common)] = (int)e.Attribute("cost");
        }
        XElement nego = root.Element("Negotiation");
        negoStep = (float?)nego?.Attribute("step") ?? 0f;
        negoBuyMin = (float?)nego?.Attribute("buyMin") ?? 1f;
        negoSellBase = (float?)nego?.Attribute("sellBase") ?? 0.5f;
    }

    public static void Destroy()
    {
        items.Clear();
        categories.Clear();
        maxStacks.Clear();
        identifyCosts.Clear();
    }

    public static ItemEntity FindItemById(int id)
    {
        return items.GetValueOrDefault(id);
    }

    public static ItemCategoryEntity FindItemCategory(string id)
    {
        return id == null ? null : categories.GetValueOrDefault(id);
    }

    /// <summary>
    /// Every item id, ascending.
    /// </summary>
    public static int[] GetAllItemID()
    {
        return items.Keys.OrderBy(id => id).ToArray();
    }

    /// <summary>
    /// A new positive item instance id drawn from random (-1 stands for none).
    /// </summary>
    public static int GenerateInstanceID(System.Random random)
    {
        return random.Next(1, int.MaxValue);
    }

    /// <summary>
    /// How many of one item a slot holds; 1 for types the file gives no stack size.
    /// </summary>
    public static sbyte MaxStackCount(EItemType type)
    {
        return maxStacks.GetValueOrDefault(type, (sbyte)1);
    }

    public static int GetIdentifyCost(ItemEntity entity)
    {
        return identifyCosts.GetValueOrDefault(entity.rarity);
    }

    /// <summary>
    /// The buy price ratio: each point the buyer's negotiation is above the shop's takes one
    /// step off the full price (and each point below adds one), never under the minimum.
    /// </summary>
    public static float GetNegoRatio(int shopNegotiation, int buyerNegotiation)
    {
        return Mathf.Max(negoBuyMin, 1f - (buyerNegotiation - shopNegotiation) * negoStep);
    }

    /// <summary>
    /// The sell price ratio: the base ratio moved one step per point of difference, between 0
    /// and the buy ratio, so selling never pays more than buying costs.
    /// </summary>
    public static float GetNegoSellRatio(int shopNegotiation, int buyerNegotiation)
    {
        return Mathf.Clamp(negoSellBase + (buyerNegotiation - shopNegotiation) * negoStep, 0f, GetNegoRatio(shopNegotiation, buyerNegotiation));
    }
}
