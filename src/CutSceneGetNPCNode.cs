/*
 * Outputs the actor rendering metadata of the AI unit found by socialID, or null when no unit is
 * found by that name.
 */
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get NPC", 1000)]
public class CutSceneGetNPCNode : Node
{
    [Output] public TopdownActorRenderingMetadata actor;
    public string socialID = "";

    public override object GetValue(NodePort port)
    {
        UnitAI_NewBasic ai = UnitAI_NewBasic.FindByName(socialID);

        if (ai)
        {
            return ai.TopdownActor;
        }

        return null;
    }
}
