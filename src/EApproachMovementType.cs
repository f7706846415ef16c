/// <summary>
/// How an enemy moves relative to its target while it waits to attack: it stands, closes in or
/// backs off.
/// </summary>
public enum EApproachMovementType
{
    None,
    Closer,
    Farther,
}
