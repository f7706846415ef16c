/*
 * Resolves an actor ID the same way as the actor getter, but outputs a Transform so other nodes
 * can use the match as a position. Sources are tried in order (player, searchable prop by guid, AI
 * unit by name, cutscene actor list), and the first hit wins; otherwise null.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 배우 포지션", 1000)]
public class CutSceneGetActorPositionNode : Node
{
    [Output] public Transform positionTransform;
    public string actorID = "";

    public override object GetValue(NodePort port)
    {
        // For "PLAYER" this returns the observer's own transform, not the transform of its
        // TopdownActor.
        if (actorID == "PLAYER" && GameCamera.Instance && GameCamera.Instance.Observer)
        {
            return GameCamera.Instance.Observer.transform;
        }

        TopdownActorRenderingMetadata actor = SearchablePositionProp.FindActorByGuid(actorID);

        if (actor)
        {
            return actor.transform;
        }

        UnitAI_NewBasic ai = UnitAI_NewBasic.FindByName(actorID);
        if (ai)
        {
            return ai.transform;
        }

        if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
        {
            List<CutSceneActor> actors = CutScenePlayer.Current.CurrentActors.GetActors();
            foreach (CutSceneActor actor2 in actors)
            {
                // If several entries have the same actorID, the first one in the list decides the
                // result.
                if (actor2.actorID == actorID)
                {
                    return actor2.obj.transform;
                }
            }
        }

        return null;
    }
}
