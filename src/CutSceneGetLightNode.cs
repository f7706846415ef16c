/*
 * Finds a 2D light by lightID among the lights registered on the currently playing cutscene. It
 * returns null when no cutscene is playing, the actor set is missing, or no ID matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 라이트", 1000)]
public class CutSceneGetLightNode : Node
{
    [Output] public Light2D light;
    public string lightID = "";

    public override object GetValue(NodePort port)
    {
        if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
        {
            List<CutSceneLight> lights = CutScenePlayer.Current.CurrentActors.GetLights();

            // With duplicate IDs, the earliest light in the list is returned.
            for (int i = 0; i < lights.Count; i++)
            {
                if (lights[i].lightID == lightID)
                {
                    return lights[i].light;
                }
            }
        }

        return null;
    }
}
