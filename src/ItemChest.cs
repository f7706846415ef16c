using UnityEngine;

/// <summary>
/// A chest in the world whose items are kept in its own grid inventory.
/// </summary>
public class ItemChest : MonoBehaviour
{
    public GridInventory inventory;
}
