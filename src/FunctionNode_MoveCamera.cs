/*
 * Points the conversation camera at a spot offset from the speaker and holds it for waitTime
 * seconds. GetFocusTarget creates a temporary GameObject at Parent.Self's position plus
 * cameraMovePos and returns its transform; DoSomething only waits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/카메라 이동", 700)]
public class FunctionNode_MoveCamera : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public float waitTime = 2f; // 카메라 이동 대기 시간
    public Vector2 cameraMovePos = new Vector2(0,0); // 카메라 이동 위치

    private GameObject tempCameraTarget; // 임시 카메라 타겟 오브젝트

    public override IEnumerator DoSomething()
    {
        yield return new WaitForSeconds(waitTime);
    }

    public override Transform GetFocusTarget()
    {
        // 유저에게 출력할 타겟을 반환하는 로직

        tempCameraTarget = new GameObject("TempCameraTarget");
        tempCameraTarget.transform.position = Parent.Self.transform.position + (Vector3)cameraMovePos;

        // The object removes itself after waitTime + 1 seconds. With the default of 2, that is 3
        // seconds, one second after the wait ends.
        GameObject.Destroy(tempCameraTarget, waitTime + 1f);

        return tempCameraTarget.transform;
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode;    //할 것 없다.
    }
}
