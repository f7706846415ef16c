// Stand-in for UnityEngine's BoxCollider2D: a box of the given size around the offset, turned and scaled with its transform.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape2D WorldShape()
        {
            Vector2 h = size * 0.5f, o = offset;
            return new Shape2D(Shape2D.Hull(new Vector2[]
            {
                transform.TransformPoint(new Vector3(o.x - h.x, o.y - h.y)),
                transform.TransformPoint(new Vector3(o.x + h.x, o.y - h.y)),
                transform.TransformPoint(new Vector3(o.x + h.x, o.y + h.y)),
                transform.TransformPoint(new Vector3(o.x - h.x, o.y + h.y)),
            }), 0f);
        }
    }
}
