/*
 * A floor portal that, after handing the player to the destination floor, takes each item listed
 * in puzzleItems out of the player's inventory.
 */
using System.Collections.Generic;

public class PortalToAnotherFloor_Shrine : PortalToAnotherFloor
{
    public List<ItemEntity> puzzleItems = new List<ItemEntity>();

    protected override void MoveFloor(PlayerAvatar unit)
    {
        base.MoveFloor(unit);

        using (new GridInventory.Permission(unit.Inventory))
        {
            for (int i = 0; i < puzzleItems.Count; i++)
            {
                // Removal runs even when the base only logs a missing floor. Each list entry
                // removes at most the one stack that HasItem reports, inside a Permission scope
                // that the using block disposes.
                if (unit.Inventory.HasItem(puzzleItems[i], out sbyte posX, out sbyte posY, out sbyte quantity))
                {
                    unit.Inventory.ForceRemoveItem(posX, posY);
                }
            }
        }
    }
}
