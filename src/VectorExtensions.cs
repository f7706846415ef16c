using UnityEngine;

/// <summary>
/// Vector helpers: GetAngle is the direction's angle in degrees.
/// </summary>
public static class VectorExtensions
{
    public static float GetAngle(this Vector2 vector)
    {
        return BratavexUtility.GetAngleFromVector(vector);
    }
}
