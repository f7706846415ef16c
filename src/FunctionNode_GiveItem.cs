/*
 * Moves an inspector-chosen item from one unit to another through DungeonManager.GiveItem. The
 * giver, the receiver and the quantity come from their ports or from the inspector fields. The
 * giver, its inventory, the receiver and its inventory are checked in that order; the first one
 * missing logs an error and ends the node without giving anything. MoveNext follows the "to"
 * connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/아이템 전달", 700)]
public class FunctionNode_GiveItem : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public UnitAvatar give;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public UnitAvatar receive;
    
    /// <summary>
    /// Inspector-only with no port. It must be set, since its id is read at the end of DoSomething
    /// without a check.
    /// </summary>
    public ItemEntity item;
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public int quantity = 1;
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var give = GetInputValue("give", this.give);
        var receive = GetInputValue("receive", this.receive);
        var quantity = GetInputValue("quantity", this.quantity);

        Debug.Log("give : " + give + " receive : " + receive);
        if (!give)
        {
            Debug.LogError("give is null");
            yield break;
        }

        if (!give.Inventory)
        {
            Debug.LogError("give.Inventory is null");
            yield break;
        }
        
        if (!receive)
        {
            Debug.LogError("receive is null");
            yield break;
        }

        if (!receive.Inventory)
        {
            Debug.LogError("receive.Inventory is null");
            yield break;
        }
        

        
        
        // Quantity is narrowed to sbyte; for example 130 becomes -126.
        DungeonManager.Instance.GiveItem(give, receive, item.id, (sbyte) quantity);
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
