// Stand-in for UnityEngine's CircleCollider2D: a circle around the offset, its radius scaled by the larger axis scale.
using System;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D WorldShape()
        {
            Vector2 center = transform.TransformPoint(offset);
            float sx = ((Vector2)transform.TransformPoint(offset + Vector2.right) - center).magnitude;
            float sy = ((Vector2)transform.TransformPoint(offset + Vector2.up) - center).magnitude;
            return new Shape2D(new[] { center }, radius * Math.Max(sx, sy));
        }
    }
}
