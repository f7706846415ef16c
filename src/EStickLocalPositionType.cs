/// <summary>
/// Where on its target a buff's effect sticks.
/// </summary>
public enum EStickLocalPositionType
{
    None,
}
