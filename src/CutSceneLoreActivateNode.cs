/*
 * Activates the configured lore entity through the LoreController on the camera observer's object.
 * If there is no such component it does nothing, and in either case it continues to the connected
 * output after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 기타/로어 활성화"), 1000)]
public class CutSceneLoreActivateNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    public LoreEntity loreEntity;

    public override IEnumerator DoMicroEvent()
    {
        LoreController loreController = GameCamera.Instance.Observer.GetComponent<LoreController>();

        // The component lookup can return nothing, and in that case the step simply passes
        // through.
        if (loreController)
        {
            loreController.ActivateLore(loreEntity);
        }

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
