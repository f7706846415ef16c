/*
 * Takes the inspector-set item out of the inventory of the avatar wired into receive, if the item
 * is there, then continues to the single next node; without the item the talk ends here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/아이템 제거", 700)]
public class FunctionNode_RemoveItem : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output] public ConversationEmpty to;
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public UnitAvatar receive;
    public ItemEntity item;

    private bool removed;

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return removed ? nextNode : null;
    }

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        UnitAvatar receiver = GetInputValue("receive", receive);
        if (receiver == null)
        {
            removed = false;
            yield break;
        }

        // HasItem returns the x/y cell of the item (and its quantity), which ForceRemoveItem then
        // uses. The whole check runs inside a GridInventory.Permission scope that is disposed when
        // the statement ends. If the item is absent, nothing changes.
        removed = receiver.Inventory.HasItem(item, out sbyte x, out sbyte y, out sbyte _);
        using (new GridInventory.Permission(receiver.Inventory)) if (removed) receiver.Inventory.ForceRemoveItem(x, y);
    }
}
