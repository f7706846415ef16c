/*
 * Drops a new lootable item at a fixed offset from the conversation's owning unit when the graph
 * reaches this node, but only when the local player object is the server. The item entity and
 * quantity come from the connected ports, or from the inspector values when a port is unconnected.
 * The new object is set up with a fresh instance id and then spawned across the network through
 * Mirror. MoveNext follows the single "to" connection to the next node.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/바닥에 아이템 생성하기", 700)]
public class FunctionNode_CreateItemOnGround : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ItemEntity itemEntity;
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public int quantity = 1;
    public Vector3 positionOffset = new Vector3(-1, 0);

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // On clients, or when there is no local player yet, only the base step runs and nothing is
        // created.
        if (NetworkPlayer.Self && NetworkPlayer.Self.isServer)
        {
            UnitAI_NewBasic ai = Parent.Self;
            // A null or destroyed entity is skipped by the Unity truthiness check below, so
            // nothing is spawned.
            var itemEntity = GetInputValue("itemEntity", this.itemEntity);
            if (itemEntity)
            {
                var quantity = GetInputValue("quantity", this.quantity);

                GameObject lootableItem = GameObject.Instantiate(
                    Resources.Load<GameObject>("LootableItem"),
                    ai.transform.position + positionOffset,
                    Quaternion.identity
                );
                
                lootableItem.GetComponent<Item>()
                    .Initialize(ItemDatabase.GenerateInstanceID(new System.Random()), itemEntity.id, (sbyte) quantity);

                // Initialize runs first, so the item's ids and count are already set when the
                // object is spawned.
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
