using UnityEngine;

/// <summary>
/// The tree shop items a player holds, counted in the save (TreeShopItem_{id}_PurchasedCount): an
/// item on sale can be had until its maximum quantity is reached.
/// </summary>
public class TreeShopItemStorage : MonoBehaviour
{
    public bool CanBuyItem(TreeShopItemEntity item)
    {
        return item.isEnabled && SaveManager.Current.GetInt(string.Format("TreeShopItem_{0}_PurchasedCount", item.id), 0) < item.maxQuantity;
    }

    public void BuyItem(string id)
    {
        string key = string.Format("TreeShopItem_{0}_PurchasedCount", id);
        SaveManager.Current.SetInt(key, SaveManager.Current.GetInt(key, 0) + 1);
    }
}
