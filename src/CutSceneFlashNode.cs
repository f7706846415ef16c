/*
 * Plays a screen flash through the UI flash element and finishes its step after one frame, because
 * the flash call is not awaited. The next step is whichever cutscene node is connected to the "to"
 * output, or null when nothing is connected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 효과/컷씬 화면 플래쉬"), 1000)]
public class CutSceneFlashNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    /// <summary>
    /// The default is white at 30% alpha. The duration in time is passed to Flash together with the
    /// SCALED time type.
    /// </summary>
    public Color color = new Color(1, 1, 1, 0.3f);
    public float time = 1f;

    public override IEnumerator DoMicroEvent()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(color, time, EFlashScreenTImeType.SCALED);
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
