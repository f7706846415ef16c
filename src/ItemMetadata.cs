using System;

/// <summary>
/// An item as plain data: its instance id (-1 for none yet), its entity id in ItemDatabase and the
/// quantity of the stack. Kept in the sub-bag, the temporary storage and the starting items, and
/// sent in the inventory's commands.
/// </summary>
[Serializable]
public struct ItemMetadata
{
    public int instanceID;
    public int entityID;
    public sbyte quantity;

    public ItemMetadata(int instanceID, int entityID, sbyte quantity = 1)
    {
        this.instanceID = instanceID;
        this.entityID = entityID;
        this.quantity = quantity;
    }

    public ItemMetadata(int instanceID, ItemEntity entity, sbyte quantity) : this(instanceID, entity.id, quantity)
    {
    }
}
