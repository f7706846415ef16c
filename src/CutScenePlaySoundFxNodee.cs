/*
 * Fire-and-forget sound effect step. It creates an FMOD instance of the event, attaches it to the
 * camera tracker's target, starts it and releases it at once, then moves on after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using XNode;

[NodeWidth(330), CreateNodeMenu("컷씬 사운드/컷씬 Sound FX 재생", 1000)]
public class CutScenePlaySoundFxNodee : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    public EventReference path;

    public override IEnumerator DoMicroEvent()
    {
        EventInstance eventInstance = RuntimeManager.CreateInstance(path);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, GameCamera.Instance.targetTracker.Target);
        eventInstance.start();
        // Releasing right after start lets FMOD free the instance once playback ends. The node
        // keeps no handle, so this sound cannot be stopped or changed later.
        eventInstance.release();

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
