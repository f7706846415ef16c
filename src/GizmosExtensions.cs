using UnityEngine;

/// <summary>
/// Editor drawing helpers beside Gizmos; like Gizmos they draw nothing in play.
/// </summary>
public static class GizmosExtensions
{
    /// <summary>An arrow from one point to another.</summary>
    public static void DrawArrowLine(Vector3 from, Vector3 to)
    {
    }
}
