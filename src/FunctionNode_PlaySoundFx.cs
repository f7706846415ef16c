/*
 * Fires a one-shot FMOD event at the node's focus target and moves on without waiting for the
 * sound to end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/Sound FX 재생", 700)]
[XNode.Node.NodeWidth(240)]
public class FunctionNode_PlaySoundFx : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public FMODUnity.EventReference path;
    
    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        // The instance is created, attached to GetFocusTarget so it follows that transform,
        // started, then released. FMOD frees a released instance once it stops, so the sound still
        // plays out in full.
        FMOD.Studio.EventInstance instance = (FMODUnity.RuntimeManager.CreateInstance(path));
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(instance, GetFocusTarget(), (Rigidbody2D)null);
        instance.start();
        instance.release();
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
