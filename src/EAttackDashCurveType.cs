/// <summary>
/// How an attack dash's speed changes over its time.
/// </summary>
public enum EAttackDashCurveType
{
    Deceleration,
}
