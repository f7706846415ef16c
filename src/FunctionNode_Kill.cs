/*
 * Removes a unit in one step. It takes the avatar from the obj port (or the inspector value), runs
 * its forced death, destroys its GameObject, and continues to the next node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/Kill Avatar", 700)]
public class FunctionNode_Kill : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict)] public UnitAvatar obj;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        var killTarget = GetInputValue("obj", obj);

        if (killTarget)
        {
            // ForceDie runs first, on the live object, and Destroy then removes it at the end of
            // the frame. With no target, both calls are skipped.
            killTarget.ForceDie();
            GameObject.Destroy(killTarget.gameObject);
        }
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
