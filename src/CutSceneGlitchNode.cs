/*
 * Starts the camera's glitch effect with the configured type and ends its step after one frame,
 * because Play is not awaited. Flow continues to the node connected to "to", or ends with null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 효과/컷씬 화면 글리치 효과"), 1000)]
public class CutSceneGlitchNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    /// <summary>
    /// This index is passed unchanged to glitch.Play.
    /// </summary>
    public int type = 0;

    public override IEnumerator DoMicroEvent()
    {
        GameCamera.Instance.glitch.Play(type);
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
