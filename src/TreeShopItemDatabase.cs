using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// The tree shop's items, read from Resources/Data/TreeShopItems.xml and registered under the
/// resource path TreeShopItem/{id}, where the save-profile screen loads them.
/// </summary>
public static class TreeShopItemDatabase
{
    private static readonly Dictionary<string, TreeShopItemEntity> items = new Dictionary<string, TreeShopItemEntity>();

    public static int Count => items.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("TreeShopItems").Elements("TreeShopItem"))
        {
            TreeShopItemEntity item = DatabaseFile.Create<TreeShopItemEntity>(e);
            item.id = (string)e.Attribute("id");
            item.group = DatabaseFile.Enum(e, "group", TreeShopItemEntity.EGroup.Normal);
            item.isEnabled = (bool?)e.Attribute("isEnabled") ?? true;
            item.maxQuantity = (int?)e.Attribute("maxQuantity") ?? 1;
            items[item.id] = item;
            Resources.Register("TreeShopItem/" + item.id, item);
        }
    }

    public static void Destroy()
    {
        items.Clear();
    }
}
