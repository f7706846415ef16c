using XNode;

/// <summary>
/// The avatars of a talk, for the avatar inputs of the conversation's steps: self gives the
/// speaking NPC's avatar, listener the avatar it talks to.
/// </summary>
[Node.NodeTint("#13CC22")]
[Node.CreateNodeMenu("Value/대화 아바타", 500)]
public class ConversationAvatarNode : Node
{
    [Node.Output(ShowBackingValue.Never, ConnectionType.Multiple)]
    public UnitAvatar self;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Multiple)]
    public UnitAvatar listener;

    public override object GetValue(NodePort port)
    {
        UnitAI_NewBasic speaker = ((RoleGraph)graph).Self;
        return port.fieldName == nameof(self) ? speaker.Avatar : speaker.CurrentTalkingAvatar;
    }
}
