/*
 * Opens the system-message UI with this node's localized text and moves on without waiting for it
 * to close.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/SystemMessage", 700)]
public class FunctionNode_SystemMessage : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public LocalizedString message = new LocalizedString("");

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        // The text is passed as is, without the KeywordDatabase.Convert pass used by the
        // message-box steps.
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(message.ToString());
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode;    //할 것 없다.
    }
}
