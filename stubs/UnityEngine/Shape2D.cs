// Stand-in for UnityEngine's Physics2D internals: the shape geometry behind the queries (no Unity type of its own).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A convex polygon (corners counter-clockwise; one corner for a circle) grown by a radius.</summary>
    internal readonly struct Shape2D
    {
        public readonly Vector2[] corners;
        public readonly float radius;

        public Shape2D(Vector2[] corners, float radius)
        {
            this.corners = corners;
            this.radius = radius;
        }

        public static Shape2D Box(Vector2 center, Vector2 size, float angleDegrees)
        {
            float a = angleDegrees * Mathf.Deg2Rad, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Vector2 ax = new Vector2(c, s) * (size.x * 0.5f), ay = new Vector2(-s, c) * (size.y * 0.5f);
            return new Shape2D(Hull(new[] { center - ax - ay, center + ax - ay, center + ax + ay, center - ax + ay }), 0f);
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        /// <summary>Convex hull, counter-clockwise, without repeated or collinear points.</summary>
        public static Vector2[] Hull(IEnumerable<Vector2> points)
        {
            List<Vector2> p = new List<Vector2>(points);
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            List<Vector2> h = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = h.Count;
                for (int i = 0; i < p.Count; i++)
                {
                    Vector2 q = p[pass == 0 ? i : p.Count - 1 - i];
                    while (h.Count >= start + 2 && Cross(h[h.Count - 1] - h[h.Count - 2], q - h[h.Count - 2]) <= 1e-9f)
                        h.RemoveAt(h.Count - 1);
                    h.Add(q);
                }
                h.RemoveAt(h.Count - 1);
            }
            if (h.Count == 0 && p.Count > 0)
                h.Add(p[0]);
            if (h.Count == 2 && (h[0] - h[1]).sqrMagnitude < 1e-12f)
                h.RemoveAt(1);
            return h.ToArray();
        }

        /// <summary>The set of places where a shape <paramref name="query"/> (given around the origin) touches this one.</summary>
        public Shape2D MinkowskiDifference(Shape2D query)
        {
            List<Vector2> differences = new List<Vector2>();
            foreach (Vector2 b in corners)
                foreach (Vector2 a in query.corners)
                    differences.Add(b - a);
            return new Shape2D(Hull(differences), radius + query.radius);
        }

        /// <summary>Closest point of the polygon core to p (p itself when inside).</summary>
        Vector2 CoreClosest(Vector2 p)
        {
            if (corners.Length == 1)
                return corners[0];
            bool inside = corners.Length >= 3;
            for (int i = 0; i < corners.Length && inside; i++)
                inside = Cross(corners[(i + 1) % corners.Length] - corners[i], p - corners[i]) >= 0f;
            if (inside)
                return p;
            Vector2 best = corners[0];
            float bestSq = float.PositiveInfinity;
            for (int i = 0; i < corners.Length; i++)
            {
                Vector2 a = corners[i], e = corners[(i + 1) % corners.Length] - a;
                float len = e.sqrMagnitude;
                Vector2 c = len > 0f ? a + e * Mathf.Clamp01(Dot(p - a, e) / len) : a;
                float sq = (p - c).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = c;
                }
            }
            return best;
        }

        public bool Contains(Vector2 p) => (p - CoreClosest(p)).sqrMagnitude <= radius * radius;

        /// <summary>Closest point of the shape to p, p itself when inside.</summary>
        public Vector2 Closest(Vector2 p)
        {
            Vector2 c = CoreClosest(p), d = p - c;
            float m = d.magnitude;
            return m <= radius ? p : c + d / m * radius;
        }

        /// <summary>Outward normal at a point on the boundary.</summary>
        public Vector2 Normal(Vector2 p)
        {
            Vector2 d = p - CoreClosest(p);
            if (d.sqrMagnitude > 1e-10f)
                return d.normalized;
            Vector2 best = Vector2.zero;
            float bestDist = float.NegativeInfinity;
            for (int i = 0; i < corners.Length; i++)
            {
                Vector2 e = corners[(i + 1) % corners.Length] - corners[i], n = new Vector2(e.y, -e.x).normalized;
                float dist = Dot(p - corners[i], n);
                if (dist > bestDist)
                {
                    bestDist = dist;
                    best = n;
                }
            }
            return best;
        }

        /// <summary>The point of the shape farthest along a unit direction.</summary>
        public Vector2 Support(Vector2 dir)
        {
            Vector2 best = corners[0];
            foreach (Vector2 c in corners)
                if (Dot(c, dir) > Dot(best, dir))
                    best = c;
            return best + dir * radius;
        }

        /// <summary>First distance along the unit direction d at which a ray from o meets the shape (0 when o is inside).</summary>
        public bool Cast(Vector2 o, Vector2 d, float maxDistance, out float t)
        {
            t = 0f;
            if (Contains(o))
                return true;
            if (d.sqrMagnitude == 0f)
                return false;
            float best = float.PositiveInfinity;
            if (radius > 0f)
            {
                foreach (Vector2 c in corners)
                {
                    Vector2 f = o - c;
                    float b = Dot(f, d), disc = b * b - (Dot(f, f) - radius * radius);
                    if (disc >= 0f)
                    {
                        float hit = -b - (float)Math.Sqrt(disc);
                        if (hit >= 0f && hit < best)
                            best = hit;
                    }
                }
            }
            for (int i = 0; i < corners.Length && corners.Length >= 2; i++)
            {
                Vector2 e = corners[(i + 1) % corners.Length] - corners[i], n = new Vector2(e.y, -e.x).normalized * radius;
                Vector2 s0 = corners[i] + n;
                float denom = Cross(d, e);
                if (Math.Abs(denom) < 1e-12f)
                    continue;
                float hit = Cross(s0 - o, e) / denom, u = Cross(s0 - o, d) / denom;
                if (hit >= 0f && u >= 0f && u <= 1f && hit < best)
                    best = hit;
            }
            if (float.IsPositiveInfinity(best) || best > maxDistance)
                return false;
            t = best;
            return true;
        }

        public Bounds Bounds(float z)
        {
            Vector2 min = corners[0], max = corners[0];
            foreach (Vector2 c in corners)
            {
                min = new Vector2(Math.Min(min.x, c.x), Math.Min(min.y, c.y));
                max = new Vector2(Math.Max(max.x, c.x), Math.Max(max.y, c.y));
            }
            Vector2 size = max - min + new Vector2(2f * radius, 2f * radius);
            return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, z), new Vector3(size.x, size.y, 0f));
        }
    }
}
