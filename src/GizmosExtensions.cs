using UnityEngine;

/// <summary>
/// Editor drawings the Gizmos lack: DrawArrowLine draws a line from one point to another with an
/// arrow head at the end (a trap's shot path).
/// </summary>
public static class GizmosExtensions
{
    public static void DrawArrowLine(Vector3 from, Vector3 to)
    {
        Gizmos.DrawLine(from, to);
        float angle = BratavexUtility.GetAngle(to - from);
        Gizmos.DrawLine(to, to + BratavexUtility.GetVector3FromAngle(angle + 150f) * 0.25f);
        Gizmos.DrawLine(to, to + BratavexUtility.GetVector3FromAngle(angle - 150f) * 0.25f);
    }
}
