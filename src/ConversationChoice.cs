using XNode;

/// <summary>
/// One entry of a choice menu: its label, whether it can be picked, and the node it leads to.
/// </summary>
public class ConversationChoice
{
    public LocalizedString Name;
    public bool Active;
    public Node Node;

    public ConversationChoice(LocalizedString name, bool active, Node node)
    {
        Name = name;
        Active = active;
        Node = node;
    }
}
