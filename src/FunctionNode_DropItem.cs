/*
 * Takes the item at a given grid cell out of a unit's inventory and drops it as a network-spawned
 * lootable item one unit below that unit. The instance id, entity id and quantity are read before
 * the removal and passed to the new object, so the dropped item keeps its identity. Nothing
 * happens when the unit is missing or the cell is empty. MoveNext follows the "to" connection.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/아이템 바닥에 떨어뜨리기", 700)]
public class FunctionNode_DropItem : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public UnitAvatar inventory;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
    public int xIdx;

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
    public int yIdx;
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var inven = GetInputValue("inventory", this.inventory);

        if (inven)
        {
            NewItemOwnInstance item = inven.Inventory.FindItem(new ItemPosition(xIdx, yIdx));

            if (item != null)
            {
                // The values are copied out before ForceRemoveItem, so they are still at hand
                // after the inventory drops the entry.
                var instanceID = item.InstanceID;
                var entityID = item.EntityID;
                var quantity = item.Quantity;

                // The forced removal runs inside a GridInventory.Permission using block, which is
                // disposed right after the call. The cell indices are narrowed to sbyte.
                using (new GridInventory.Permission(inven.Inventory)) inven.Inventory.ForceRemoveItem((sbyte)xIdx, (sbyte)yIdx);
                
                // The drop point is always one unit below the inventory owner's position.
                GameObject lootableItem = GameObject.Instantiate(
                    Resources.Load<GameObject>("LootableItem"),
                    inven.transform.position + new Vector3(0,-1),
                    Quaternion.identity
                );

                lootableItem.GetComponent<Item>().Initialize(instanceID, entityID, quantity);
                
                NetworkServer.Spawn(lootableItem);
            }
        }
    }
    
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
