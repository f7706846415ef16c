/// <summary>
/// How one faction acts toward another: it helps, ignores or attacks it.
/// </summary>
public enum ERelationBehaviour
{
    Friendly,
    Neutral,
    Hostile,
}
