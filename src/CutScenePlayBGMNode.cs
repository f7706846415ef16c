/*
 * Hands the given FMOD event to the sound manager as background music and proceeds after one
 * frame. Stopping or replacing the music is left to the sound manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 사운드/컷씬 BGM 켜기", 1000)]
public class CutScenePlayBGMNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;
    public FMODUnity.EventReference eventReference;

    public override IEnumerator DoMicroEvent()
    {
        SoundManager.Instance.PlayBGM(eventReference);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        // When "to" has no connection, the result is null and this path of the cutscene ends.
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}
