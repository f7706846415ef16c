/// <summary>
/// An item in a grid inventory's slot: instance id, entity id, cell, quantity, and the charm or
/// stone tablet object it put on the avatar. A slot's value is replaced, not changed, when the
/// item moves or its quantity changes.
/// </summary>
public class NewItemOwnInstance
{
    public int InstanceID { get; }
    public int EntityID { get; }
    public sbyte XIdx { get; }
    public sbyte YIdx { get; }
    public sbyte Quantity { get; }
    public Charm_Basic Charm { get; }
    public StoneTablet StoneTablet { get; }

    public ItemEntity Entity => ItemDatabase.FindItemById(EntityID);
    public ItemPosition Position => new ItemPosition(XIdx, YIdx);

    public NewItemOwnInstance(int instanceID, int entityID, sbyte x, sbyte y, sbyte quantity, Charm_Basic charm = null, StoneTablet stoneTablet = null)
    {
        InstanceID = instanceID;
        EntityID = entityID;
        XIdx = x;
        YIdx = y;
        Quantity = quantity;
        Charm = charm;
        StoneTablet = stoneTablet;
    }

    /// <summary>
    /// A click on the slot: a rotatable stone tablet turns a quarter (called under the inventory's
    /// write permission, so its effect comes off and goes back on at the turned cells).
    /// </summary>
    public void DoClickAction()
    {
        if (StoneTablet && StoneTablet.isRotatable)
        {
            StoneTablet.Rotate();
        }
    }
}
