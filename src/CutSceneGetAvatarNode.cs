using UnityEngine;
using XNode;

/// <summary>
/// The avatar of a cut-scene's actor, for the avatar inputs of its steps (CutSceneCreateEmojiNode):
/// the local player's for "PLAYER", else the NPC's of that social id; null when there is none.
/// </summary>
[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 아바타", 1000)]
public class CutSceneGetAvatarNode : Node
{
    [Output] public UnitAvatar avatar;
    public string actorID = "";

    public override object GetValue(NodePort port)
    {
        if (actorID == "PLAYER" && GameCamera.Instance && GameCamera.Instance.Observer)
        {
            return GameCamera.Instance.Observer;
        }

        UnitAI_NewBasic ai = UnitAI_NewBasic.FindByName(actorID);
        return ai ? ai.Avatar : null;
    }
}
