/*
 * One selectable answer in a choice phase: the phase node reads its localized label and active
 * flag to build the menu, and once picked, MoveNext follows its single nextNode link.
 */
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 선택지", 1000)]
public class CutSceneChoiceNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneChoiceOutput fromSelector;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty nextNode;

    [Input(typeConstraint = TypeConstraint.Strict)] public bool active = true;
    public LocalizedString choiceName = new LocalizedString("");

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("nextNode").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}
