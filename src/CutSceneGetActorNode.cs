/*
 * Turns an actor ID string into actor rendering metadata. It tries each source in a fixed order
 * and returns the first hit: the camera observer's actor for "PLAYER", a searchable prop by guid,
 * an AI unit by name, then the current cutscene's actor list. It returns null when every source
 * fails.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 배우", 1000)]
public class CutSceneGetActorNode : Node
{
    [Output] public TopdownActorRenderingMetadata actor;
    public string actorID = "";

    public override object GetValue(NodePort port)
    {
        // When the camera or its observer is missing, "PLAYER" is not special-cased and falls
        // through to the ordinary lookups below.
        if (actorID == "PLAYER" && GameCamera.Instance && GameCamera.Instance.Observer)
        {
            return GameCamera.Instance.Observer.TopdownActor;
        }

        TopdownActorRenderingMetadata actor = SearchablePositionProp.FindActorByGuid(actorID);

        if (actor)
        {
            return actor;
        }

        UnitAI_NewBasic ai = UnitAI_NewBasic.FindByName(actorID);
        if (ai)
        {
            return ai.TopdownActor;
        }

        if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
        {
            List<CutSceneActor> actorList = CutScenePlayer.Current.CurrentActors.GetActors();
            foreach (CutSceneActor actor2 in actorList)
            {
                // This is a linear scan of the cutscene's actors. If two entries share an ID, the
                // earlier one in the list wins.
                if (actor2.actorID == actorID)
                {
                    return actor2.obj;
                }
            }
        }

        return null;
    }
}
