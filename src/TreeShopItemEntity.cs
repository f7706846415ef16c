using UnityEngine;

/// <summary>
/// An item of the tree shop: its group, whether it is on sale and how many can be bought.
/// Loaded by TreeShopItemDatabase, which registers it under the resource path TreeShopItem/{id}.
/// </summary>
public class TreeShopItemEntity : ScriptableObject
{
    /// <summary>
    /// Boss items are rewards of boss clears and Auto items are granted by the game; only Normal
    /// items are bought.
    /// </summary>
    public enum EGroup
    {
        Normal,
        Boss,
        Auto
    }

    public string id = "";
    public EGroup group;
    public bool isEnabled = true;
    public int maxQuantity = 1;
}
