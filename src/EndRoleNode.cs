using XNode;

/// <summary>
/// The last step of an NPC's conversation: it leads nowhere, so the talk ends there.
/// </summary>
[Node.NodeTint("#CC1322")]
[Node.CreateNodeMenu("End Role Node", 800)]
public class EndRoleNode : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;

    public override ConversationNode MoveNext()
    {
        return null;
    }
}
