/// <summary>
/// How a buff's looping effect is shown on its target.
/// </summary>
public enum ELoopFxType
{
    None,
}
