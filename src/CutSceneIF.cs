/*
 * Branching cutscene step. It reads the criteria boolean from its connected input or the inline
 * field and compares it with the value that compare selects. On a match it follows trueNode,
 * otherwise falseNode; an unconnected branch yields null.
 */
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD"), CreateNodeMenu("컷씬 IF", 999)]
public class CutSceneIF : CutSceneNode
{
    public enum Compare
    {
        IsTrue,
        IsFalse
    }

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    public Compare compare;
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public bool criteria = true;

    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty trueNode;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty falseNode;

    public override CutSceneNode MoveNext()
    {
        // IsTrue maps to true and IsFalse to false. For example, IsFalse with criteria false is a
        // match, so the trueNode branch is taken.
        bool standard = compare == Compare.IsTrue ? true : false;

        if (GetInputValue("criteria", criteria) == standard)
        {
            return GetOutputPort("trueNode").Connection?.node as CutSceneNode;
        }

        return GetOutputPort("falseNode").Connection?.node as CutSceneNode;
    }
}
