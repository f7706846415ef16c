/*
 * Ends a buff, identified by buffID, on the actor connected to the target input. It acts only
 * while a Mirror server is active, the unit database returns a buff for the ID, and the target has
 * a UnitAvatar; otherwise it does nothing. In every case the step ends after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu(("컷씬 배우/배우 버프 제거"), 1000)]
public class CutSceneRemoveBuffNode : CutSceneNode
{
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata target;
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    public string buffID = "";

    public override IEnumerator DoMicroEvent()
    {
        // Where the network server is not active, for example on a pure client, the removal is
        // skipped.
        if (Mirror.NetworkServer.active)
        {
            if (UnitDatabase.GetBuff(buffID))
            {
                // With no fallback given, an unconnected target yields null and nothing happens.
                // This local hides the field of the same name.
                TopdownActorRenderingMetadata target = this.GetInputValue<TopdownActorRenderingMetadata>("target");
                if (target)
                {
                    UnitAvatar unitAvatar = target.GetComponent<UnitAvatar>();

                    if (unitAvatar)
                    {
                        // The buff is ended by its ID string; the database lookup above only
                        // serves as a check.
                        unitAvatar.ForcedEndBuff(buffID);
                    }
                }
            }
        }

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
}
