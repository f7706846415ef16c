using UnityEngine;

/// <summary>
/// The warning of a lobbed blast: an ellipse of radius (half as tall as wide) where a shot from
/// `from` lands.
/// </summary>
public class UI_AOEWarning_Ellipse : UI_AOEWarning
{
    public Vector2 from;
    public float radius;
    public string customMode;

    public void SetCustomMode(string mode)
    {
        customMode = mode;
    }
}
