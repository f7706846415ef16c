/*
 * Designer note placed in the cut-scene flow; at runtime it ignores its text, waits one frame and
 * passes control along its single output, so inserting it only delays the chain by a frame.
 */
using System.Collections;
using UnityEngine;
using XNode;

[NodeTint("#FFFFCC"), CreateNodeMenu("컷씬 기타/메모", 1001)]
public class CutSceneCommentNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    [TextArea(3, 10)]
    public string comment = "";

    public override IEnumerator DoMicroEvent()
    {
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}
