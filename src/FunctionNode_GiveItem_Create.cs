/*
 * Adds a newly created item straight into a receiving unit's inventory instead of taking it from
 * another unit. The receiver and the quantity come from their ports or the inspector fields, and
 * the item type comes from the inspector. MoveNext follows the "to" connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/아이템 전달(생성)", 700)]
public class FunctionNode_GiveItem_Create : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public UnitAvatar receive;
    public ItemEntity item;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public int quantity = 1;
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var receive = GetInputValue("receive", this.receive);
        var quantity = GetInputValue("quantity", this.quantity);
        
        // The metadata is built from -1, the item id and the quantity narrowed to sbyte. Receive,
        // its inventory and item must all be non-null here.
        receive.Inventory.AddItem(new ItemMetadata(-1, item.id, (sbyte) quantity), 0, true);
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
