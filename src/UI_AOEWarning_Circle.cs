using UnityEngine;

/// <summary>
/// The warning of a round blast: a circle of radius where it lands, or of a fixed custom size
/// ("WIDTHxHEIGHT" in pixels) when SetCustomMode gives one.
/// </summary>
public class UI_AOEWarning_Circle : UI_AOEWarning
{
    public Vector2 from;
    public float radius;
    public string customSize;

    public void SetCustomMode(string size)
    {
        customSize = size;
    }
}
