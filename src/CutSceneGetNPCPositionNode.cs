/*
 * Outputs the Transform of the actor belonging to the AI unit named by socialID. It returns null
 * when either the unit or its TopdownActor is missing.
 */
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get NPC 포지션", 1000)]
public class CutSceneGetNPCPositionNode : Node
{
    [Output] public Transform positionTransform;
    public string socialID = "";

    public override object GetValue(NodePort port)
    {
        UnitAI_NewBasic ai = UnitAI_NewBasic.FindByName(socialID);
        if (ai && ai.TopdownActor)
        {
            return ai.TopdownActor.transform;
        }

        return null;
    }
}
