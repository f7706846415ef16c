using System;
using System.Collections;
using Mirror;
using UnityEngine;
using XNode;

/// <summary>
/// One entry of a chest's contents: an item entity and its count.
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

        // Reads every value connected to "content", since the port accepts multiple connections;
        // with none, the node's own content. The chest is no longer used: only the server lays
        // each content on the ground as loot, at the speaking unit's position plus positionOffset.
        var contents = GetInputValues("content", content);
        foreach (var item in contents)
        {
            if (item == null || !item.entity || !NetworkServer.active)
                continue;

            GameObject lootableItem = GameObject.Instantiate(
                Resources.Load<GameObject>("LootableItem"),
                ai.transform.position + positionOffset,
                Quaternion.identity
            );
            lootableItem.GetComponent<Item>()
                .Initialize(ItemDatabase.GenerateInstanceID(new System.Random()), item.entity.id, (sbyte) item.quantity);
            NetworkServer.Spawn(lootableItem);
        }
    }
    
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
