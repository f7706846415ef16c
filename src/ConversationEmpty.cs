using System;

/// <summary>
/// The value type of a conversation's flow ports ("from" and "to"): it carries nothing, a
/// connection between two of them only orders the steps.
/// </summary>
[Serializable]
public class ConversationEmpty
{
}
