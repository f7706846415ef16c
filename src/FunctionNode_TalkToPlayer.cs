/*
 * Makes the speaker start talking to the observed player once that player comes close. It does
 * nothing if a talk panel is already open or if the observer is not the server. Otherwise it
 * checks the distance every 0.2 seconds and calls Talk once the distance is 4 units or less.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/플레이어에게 말 걸기", 700)]
public class FunctionNode_TalkToPlayer : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        
        if (Parent.CurrentTalkingPanel) {
            Debug.LogError("대화 중에는 이 노드가 무시됩니다.");
            yield break;
        }
        
        if (!GameCamera.Instance || !GameCamera.Instance.Observer || !GameCamera.Instance.Observer.isServer) {
            yield break;
        }
        

        while (true) {
            // Distance is measured in full 3D between avatar and observer. For example, points at
            // (0, 0) and (3, 3) are about 4.24 apart, so the loop keeps waiting.
            if ((Parent.Self.Avatar.transform.position - GameCamera.Instance.Observer.transform.position).magnitude <= 4f) {
                break;
            }

            yield return new WaitForSeconds(0.2f);
        }

        Parent.Self.Talk(GameCamera.Instance.Observer);
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
