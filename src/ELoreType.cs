/// <summary>
/// How a lore entry is told by its prop: said by the prop (Speech) or thought by the player who
/// reads it (Monologue).
/// </summary>
public enum ELoreType
{
    Speech,
    Monologue,
}
