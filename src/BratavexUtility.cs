using System.Globalization;
using UnityEngine;

/// <summary>
/// Angle and vector helpers of the game. Angles are in degrees, counter-clockwise from +x.
/// </summary>
public static class BratavexUtility
{
    public static float GetAngleFromVector(Vector2 direction)
    {
        return (float)System.Math.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    /// <summary>The angle of the direction from origin to target.</summary>
    public static float GetAngle(Vector2 target, Vector2 origin)
    {
        return GetAngleFromVector(target - origin);
    }

    /// <summary>Reads a float written with '.' as the decimal mark, whatever the culture.</summary>
    public static float ParseToFloat(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }
}
