using UnityEngine;

/// <summary>
/// The icon of one replenishment of a ReplenishmentShop (its index there): the item offered and
/// the rotation it is shown with.
/// </summary>
public class UI_ReplenishmentIcon : MonoBehaviour
{
    public ReplenishmentShop Shop { get; set; }
    public int ReplenishmentIdx { get; set; }
    public ItemEntity Entity { get; set; }
    public int rotation;
}
