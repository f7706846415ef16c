/*
 * Turns a named switch on or off through SwitchManager.SetSwitch and continues to the next node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/스위치 켜기or끄기", 700)]
public class FunctionNode_SetSwitch : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output] public ConversationEmpty to;
    /// <summary>
    /// The value input accepts one connection (Override). When unwired, the inspector value is
    /// used, which is true by default. The name can't be wired and always comes from switchName.
    /// </summary>
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public bool switchValue = true;
    public string switchName = "";

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        bool value = GetInputValue("switchValue", switchValue);

        // 스위치 설정
        SwitchManager.SetSwitch(switchName, value);
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
