/*
 * Sets a named destiny switch through SwitchManager.SetDestinySwitch and moves on. The name and
 * value come from connected ports when wired, otherwise from the inspector fields. notify always
 * comes from the inspector and is passed along.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/운명 개변", 700)]
public class FunctionNode_DestinyChange : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public string destinySwitchName = "";
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public bool destinySwitchValue = true;

    public bool notify;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        // Both inputs are resolved when the step runs. An unwired value input falls back to
        // destinySwitchValue, which defaults to true.
        SwitchManager.SetDestinySwitch(GetInputValue("destinySwitchName", destinySwitchName), GetInputValue("destinySwitchValue", destinySwitchValue), notify);
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
