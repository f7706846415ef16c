/*
 * Writes one boolean into the current save data under a key, then continues to the next node. The
 * key and value come from connected ports when wired; otherwise the inspector fields are used, and
 * the value defaults to true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/Save Set Boolk", 700)]
public class FunctionNode_SaveSetBool : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public string saveKey = "";
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public bool saveValue = true;
    public bool notify;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        // 스위치 설정
        SaveManager.Current.SetBool(GetInputValue("saveKey", saveKey), GetInputValue("saveValue", saveValue));
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
