/// <summary>What the simple boss does: waits for its AI's next pattern, or fires one.</summary>
public enum ESimpleBossState
{
    Idle,
    Attack,
}
