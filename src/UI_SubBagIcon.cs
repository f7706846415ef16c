using UnityEngine;

/// <summary>
/// The icon of a sub-bag on an inventory screen: the bag held in the inventory's sub-bag slot X.
/// </summary>
public class UI_SubBagIcon : MonoBehaviour
{
    public GridInventory Inventory { get; set; }
    public sbyte X { get; set; }
}
