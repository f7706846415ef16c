/*
 * Schedules the place-name banner and lets the graph move on after one frame. The banner coroutine
 * runs on the combat manager: it waits until the UI control stack is null, then waits waitTime
 * seconds, then opens the place indicator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 기타/컷씬 장소 ui 표시"), 1000)]
public class CutScenePlaceIndicateNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    public float waitTime = 1f;
    public LocalizedString placeName = new LocalizedString("");
    public LocalizedString placeDescription = new LocalizedString("");

    public override IEnumerator DoMicroEvent()
    {
        // The coroutine is started on the combat manager and not awaited, so it keeps running
        // after this step ends.
        CombatManager.Instance.StartCoroutine(OpenPlace());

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

    private IEnumerator OpenPlace()
    {
        // This polls once per frame for as long as CurrentControlStack is non-null.
        while (UIManager.Instance.CurrentControlStack != null)
        {
            yield return null;
        }

        // The delay is counted in scaled time, starting once the control stack is clear.
        yield return new WaitForSeconds(waitTime);

        UIManager.Instance.GetElement<UI_PlaceIndicator>().Open(placeName, placeDescription);
    }
}
