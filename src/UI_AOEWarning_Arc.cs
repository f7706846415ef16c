using UnityEngine;

/// <summary>
/// The warning of a fan-shaped blow: an arc of angle degrees from position toward target.
/// </summary>
public class UI_AOEWarning_Arc : UI_AOEWarning
{
    public Vector2 target;
    public float angle;
}
