/*
 * Start of a cut-scene graph: one per graph, no input, and MoveNext returns the node its to output
 * links to, or null.
 */
using UnityEngine;
using XNode;

[DisallowMultipleNodes, CreateNodeMenu("Cut Scene Event", 1001)]
public class CutSceneEntryNode : CutSceneNode
{
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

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
