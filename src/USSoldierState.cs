/// <summary>
/// What a soldier is doing: free to move, or busy with its attack.
/// </summary>
public enum USSoldierState
{
    Idle,
    Attack,
}
