/*
 * Shows a yes/no box, pauses the conversation until the player answers, then branches. The
 * callbacks record the choice in yesSelected and clear waitingForResponse, which DoSomething polls
 * once per frame. MoveNext must run after DoSomething finishes: it reads yesSelected to choose
 * yesNode or noNode, and returns null if that port is unconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#FF6B35")]
[CreateNodeMenu("Function/MessageBox", 600)]
[XNode.Node.NodeWidth(320)]
public class FunctionNode_MessageBox : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output] public ConversationEmpty yesNode;
    [Output] public ConversationEmpty noNode;
    /// <summary>
    /// Forwarded to the box as isNegative; its effect is decided by the message box.
    /// </summary>
    public bool negative = false;

    //도중에 기다리는 플래그
    private bool waitingForResponse;
    private bool yesSelected;

    public LocalizedString message = new LocalizedString("");

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        // Both flags are reset on every run, so a node visited again never reuses an earlier
        // answer.
        waitingForResponse = true;
        yesSelected = false;

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(KeywordDatabase.Convert(message.ToString()), onYes: () =>
        {
            // Yes 선택
            yesSelected = true;
            waitingForResponse = false;
        }, onNo: () =>
        {
            // No 선택
            yesSelected = false;
            waitingForResponse = false;
        }, isNegative: negative);

        // 메시지박스에서 응답이 올 때까지 대화 일시 정지
        while (waitingForResponse) {
            yield return null; // 다음 프레임까지 대기
        }
    }

    public override ConversationNode MoveNext() {
        // yes or no에 따라 다른 경로 반환
        if (yesSelected) {
            ConversationNode nextNode = GetOutputPort("yesNode").Connection?.node as ConversationNode;
            return nextNode;
        } else {
            ConversationNode nextNode = GetOutputPort("noNode").Connection?.node as ConversationNode;
            return nextNode;
        }
    }
}
