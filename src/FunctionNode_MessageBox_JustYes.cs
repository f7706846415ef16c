/*
 * Shows a box with one confirm button and holds the conversation until it is pressed, then always
 * continues along yesNode. The button's callback clears waitingForResponse, which DoSomething
 * polls every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#FF6B35")]
[CreateNodeMenu("Function/MessageBox_JustYes", 600)]
[XNode.Node.NodeWidth(320)]
public class FunctionNode_MessageBox_JustYes : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output] public ConversationEmpty yesNode;
    public LocalizedString message = new LocalizedString("");

    //도중에 기다리는 플래그
    private bool waitingForResponse;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        // Set before the box opens so the wait loop below cannot finish before the callback fires.
        waitingForResponse = true;

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes(KeywordDatabase.Convert(message.ToString()), onYes: () =>
        {
            // Yes 선택
            waitingForResponse = false;
        });

        //메시지박스에서 응답이 올 때까지 대화 일시 정지
        while (waitingForResponse) {
            yield return null; // 다음 프레임까지 대기
        }
    }

    public override ConversationNode MoveNext() {
        // With Connection?., an unconnected yesNode gives null instead of throwing.
        ConversationNode nextNode = GetOutputPort("yesNode").Connection?.node as ConversationNode;
        return nextNode;
    }
}
