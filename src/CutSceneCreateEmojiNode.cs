/*
 * Shows an emote of the chosen kind on an avatar from the avatar input, then holds the cut-scene
 * for waitTime seconds before following its single output.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 FX/컷씬 아바타 FX 생성", 1000)]
public class CutSceneCreateEmojiNode : CutSceneNode
{
    public UnitAvatar.EEmoji emoji;

    [Input(typeConstraint = TypeConstraint.Strict)] public UnitAvatar avatar;
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    public float waitTime = 0.5f;

    public override IEnumerator DoMicroEvent()
    {
        UnitAvatar avatar = GetInputValue<UnitAvatar>("avatar", null);
        if (avatar)
        {
            avatar.CreateEmoji(emoji);

        }
        // The wait runs even when no avatar is connected, so timing stays the same either way.
        yield return new WaitForSeconds(waitTime);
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
