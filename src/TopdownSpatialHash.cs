using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spatial hash over the enabled TopdownRigidbody bodies: square cells keyed by their coordinate,
/// refilled from the bodies' ground positions at the first query of each frame. A cast returns
/// the bodies whose position lies in the circle or box, up to the length of results, and their
/// count.
/// </summary>
public static class TopdownSpatialHash
{
    private const float CellSize = 4f;

    private static Dictionary<Vector2Int, List<TopdownRigidbody>> cells;
    private static int builtFrame;

    public static void Initialize()
    {
        cells = new Dictionary<Vector2Int, List<TopdownRigidbody>>();
        builtFrame = -1;
    }

    public static void Destroy()
    {
        cells = null;
    }

    public static int CircleCastNonAlloc(Vector2 center, float radius, TopdownRigidbody[] results)
    {
        return Query(center, new Vector2(radius, radius), radius * radius, results);
    }

    public static int BoxCastNonAlloc(Vector2 center, Vector2 size, TopdownRigidbody[] results)
    {
        return Query(center, size * 0.5f, -1f, results);
    }

    /// <summary>
    /// Bodies within halfExtents of center on both axes and, when sqrRadius is not negative,
    /// within its root of center.
    /// </summary>
    private static int Query(Vector2 center, Vector2 halfExtents, float sqrRadius, TopdownRigidbody[] results)
    {
        Rebuild();
        // One cell of margin also finds bodies that crossed a cell border since the refill.
        Vector2Int min = CellOf(center - halfExtents);
        Vector2Int max = CellOf(center + halfExtents);
        int count = 0;
        for (int x = min.x - 1; x <= max.x + 1; x++)
        {
            for (int y = min.y - 1; y <= max.y + 1; y++)
            {
                if (!cells.TryGetValue(new Vector2Int(x, y), out List<TopdownRigidbody> cell)) continue;
                foreach (TopdownRigidbody body in cell)
                {
                    if (count == results.Length) return count;
                    if (!body) continue;
                    Vector2 offset = (Vector2)body.transform.position - center;
                    if (Mathf.Abs(offset.x) > halfExtents.x || Mathf.Abs(offset.y) > halfExtents.y) continue;
                    if (sqrRadius >= 0f && offset.sqrMagnitude > sqrRadius) continue;
                    results[count++] = body;
                }
            }
        }
        return count;
    }

    private static void Rebuild()
    {
        if (builtFrame == Time.frameCount) return;
        builtFrame = Time.frameCount;
        foreach (List<TopdownRigidbody> cell in cells.Values)
        {
            cell.Clear();
        }

        if (TopdownRigidbody.EnabledBodies == null) return;
        foreach (TopdownRigidbody body in TopdownRigidbody.EnabledBodies)
        {
            Vector2Int key = CellOf(body.transform.position);
            if (!cells.TryGetValue(key, out List<TopdownRigidbody> cell))
            {
                cells[key] = cell = new List<TopdownRigidbody>();
            }
            cell.Add(body);
        }
    }

    private static Vector2Int CellOf(Vector2 position)
    {
        return new Vector2Int(Mathf.FloorToInt(position.x / CellSize), Mathf.FloorToInt(position.y / CellSize));
    }
}
