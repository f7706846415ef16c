using UnityEngine;

/// <summary>
/// The warning of an area blast: a rectangle of size centred between two points.
/// </summary>
public class UI_AOEWarning_Rectangle : UI_AOEWarning
{
    public Vector2 size;
}
