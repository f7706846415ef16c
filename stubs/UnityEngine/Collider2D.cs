// Stand-in for UnityEngine's Collider2D: a 2D shape on an object; enabled ones are what Physics2D queries see.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        /// <summary>Enabled colliders on active objects, in the order they were enabled.</summary>
        internal static readonly List<Collider2D> active = new List<Collider2D>();

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        protected void OnEnable()
        {
            if (!active.Contains(this))
                active.Add(this);
        }

        protected void OnDisable() => active.Remove(this);

        /// <summary>The shape in world space.</summary>
        internal abstract Shape2D WorldShape();

        public Bounds bounds => WorldShape().Bounds(transform.position.z);

        public bool OverlapPoint(Vector2 point) => WorldShape().Contains(point);

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            Shape2D self = WorldShape();
            int count = 0;
            foreach (Collider2D other in Physics2D.Colliders(contactFilter.useLayerMask ? contactFilter.layerMask : -1))
            {
                if (count >= results.Length)
                    break;
                if (other != this && (contactFilter.useTriggers || !other.isTrigger)
                    && other.WorldShape().MinkowskiDifference(self).Contains(Vector2.zero))
                    results[count++] = other;
            }
            return count;
        }
    }
}
