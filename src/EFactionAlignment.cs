/// <summary>
/// The moral side an NPC identity stands on, handed to its AI with the rest of its identity.
/// </summary>
public enum EFactionAlignment
{
    Neutral,
}
