/*
 * Defines a serializable entity-and-quantity pair, and a node that collects such pairs from its
 * content port. After the base step it returns early when nothing is connected. Otherwise it only
 * logs an error and creates no items. MoveNext follows the "to" connection.
 */
using System;
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// A plain serializable pair, so it can be edited in the inspector and passed along node ports.
/// </summary>
[Serializable]
public class ItemContent
{
    public ItemEntity entity;
    public int quantity = 1;
}

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/상자 안에 여러 아이템 생성하기", 700)]
public class FunctionNode_CreateItemsInChest : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ItemContent content;
    
    public Vector3 positionOffset = new Vector3(-1, 0);

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        UnitAI_NewBasic ai = Parent.Self;

        // GetInputValues gathers the values from all connections; the empty array is the default
        // for an unconnected port.
        var contents = GetInputValues("content", Array.Empty<ItemContent>());
        if (contents == null || contents.Length == 0)
            yield break;
        
        Debug.LogError("Chest는 더이상 안쓰임");
    }
    
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
