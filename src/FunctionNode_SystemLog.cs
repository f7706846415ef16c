/*
 * Writes the node's localized message to the game log in white and continues at once to the next
 * node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/SystemLog", 700)]
public class FunctionNode_SystemLog : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public LocalizedString logMessage = new LocalizedString("");

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        // The text goes to the log as is, without the KeywordDatabase.Convert pass that the
        // message-box steps apply.
        GameLogWriter.Instance.WriteLog(logMessage.ToString(), Color.white);
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode;    //할 것 없다.
    }
}
