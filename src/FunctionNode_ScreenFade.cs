/*
 * Starts a screen fade-out in the chosen colour and returns at once, so the conversation carries
 * on while the fade runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/화면 스크린 페이드", 700)]
public class FunctionNode_ScreenFade : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public Color fadeColor = Color.white;
    public float fadingSpeed = 1f;
    public bool autoFadeIn = true;
    public float watiTime = 1f;
    public float warmUpTime = 0f;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        // The four timing fields go to FadeOut unchanged. The colour is set in the same frame,
        // right after the fade starts.
        ScreenFader.Instance.FadeOut(autoFadeIn: autoFadeIn, watiTime: watiTime, fadingSpeed: fadingSpeed, warmUpTime: warmUpTime);
        ScreenFader.Instance.SetFadeColor(fadeColor);
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
