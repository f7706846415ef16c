using UnityEngine;

/// <summary>
/// The warning of a shot or leap: a thin line from one point to another.
/// </summary>
public class UI_AOEWarning_RangeAttackLine : UI_AOEWarning
{
    public Vector2 from;
    public Vector2 to;

    public void SetFromTo(Vector2 from, Vector2 to)
    {
        this.from = from;
        this.to = to;
        transform.position = from;
    }
}
