// Stand-in for UnityEngine's Physics2D: ray, shape-cast and overlap queries worked out geometrically over the
// enabled colliders (triggers included, starts inside colliders hit at distance 0, casts sorted by distance).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        // Every layer but "Ignore Raycast", Unity's default for queries without a mask.
        const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Trigger colliders always count in these queries; Unity counts them only while
        /// Physics2D.queriesHitTriggers is on (the default), and this stub has no such setting.
        /// </summary>
        internal static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (Collider2D c in Collider2D.active.ToArray())
                if (c != null && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        static Shape2D Point => new Shape2D(new[] { Vector2.zero }, 0f);
        static Shape2D Circle(float radius) => new Shape2D(new[] { Vector2.zero }, radius);

        /// <summary>Moves <paramref name="query"/> (given around the origin) from origin along direction.</summary>
        static RaycastHit2D[] Cast(Shape2D query, Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                Shape2D shape = c.WorldShape(), swept = shape.MinkowskiDifference(query);
                if (!swept.Cast(origin, d, distance, out float t))
                    continue;
                Vector2 normal, point;
                if (t > 0f)
                {
                    Vector2 at = origin + d * t;
                    normal = swept.Normal(at);
                    point = at + query.Support(-normal);
                }
                else
                {
                    // A query that starts inside a collider always hits it at distance 0 here;
                    // Unity does this only while Physics2D.queriesStartInColliders is on (the
                    // default), and this stub has no such setting.
                    point = shape.Closest(origin);
                    normal = d != Vector2.zero ? -d : (origin - point).normalized;
                }
                hits.Add(new RaycastHit2D { collider = c, point = point, normal = normal, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static Collider2D[] Overlap(Shape2D query, Vector2 origin, int layerMask) =>
            Colliders(layerMask).Where(c => c.WorldShape().MinkowskiDifference(query).Contains(origin)).ToArray();

        static int Fill<T>(T[] found, T[] results)
        {
            int n = System.Math.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(Point, origin, direction, distance, layerMask).FirstOrDefault();

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) =>
            Fill(Cast(Point, origin, direction, distance, layerMask), results);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            Cast(Circle(radius), origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity) =>
            Cast(Circle(radius), origin, direction, distance, DefaultRaycastLayers);

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) =>
            Fill(Cast(Circle(radius), origin, direction, distance, layerMask), results);

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) =>
            Fill(Cast(Shape2D.Box(Vector2.zero, size, angle), origin, direction, distance, layerMask), results);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Overlap(Circle(radius), point, layerMask), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle) =>
            Overlap(Shape2D.Box(Vector2.zero, size, angle), point, DefaultRaycastLayers).FirstOrDefault();

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask) =>
            Fill(Overlap(Shape2D.Box(Vector2.zero, size, angle), point, layerMask), results);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) =>
            Overlap(Point, point, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point) => Overlap(Point, point, DefaultRaycastLayers);
    }
}
