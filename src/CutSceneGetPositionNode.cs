/*
 * Resolves a position ID to a Transform. "PLAYER" maps to the camera observer's transform when
 * both exist; otherwise a searchable prop is looked up by guid, then the named positions of the
 * current cutscene. It returns null when all of these fail.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 포지션", 1000)]
public class CutSceneGetPositionNode : Node
{
    [Output] public Transform positionTransform;
    public string positionID = "";

    public override object GetValue(NodePort port)
    {
        if (positionID == "PLAYER" && GameCamera.Instance && GameCamera.Instance.Observer)
        {
            return GameCamera.Instance.Observer.transform;
        }

        SearchablePositionProp prop = SearchablePositionProp.FindByGuid(positionID);
        if (prop)
        {
            return prop.transform;
        }

        if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
        {
            List<CutScenePosition> positions = CutScenePlayer.Current.CurrentActors.GetPositions();
            foreach (var position in positions)
            {
                // Positions are matched by exact string comparison, and the first match in the
                // list wins.
                if (position.positionID == positionID)
                {
                    return position.position;
                }
            }
        }

        return null;
    }
}
