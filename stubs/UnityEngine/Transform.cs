// Stand-in for UnityEngine's Transform: position, rotation and scale relative to a parent, with the
// world values composed through the parent chain, and the ordered children.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>The world scale, ignoring the skew that rotated non-uniform parents give.</summary>
        internal Vector3 LossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.LossyScale, localScale);

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, position);
            return parentTransform is null ? p : parentTransform.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = parentTransform is null ? position : parentTransform.InverseTransformPoint(position);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
        }

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent
        {
            get { return parentTransform; }
            // This stub gives no warning when the Transform is a RectTransform, whereas Unity
            // warns here and suggests calling SetParent with worldPositionStays set to false.
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Transform p = parent;
            if (ReferenceEquals(p, parentTransform)) return;
            for (Transform t = p; t is not null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: " + name + " can't become a child of its own child.");
                    return;
                }
            }
            Vector3 pos = position, scale = LossyScale;
            Quaternion rot = rotation;
            AttachTo(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p is null ? Vector3.one : p.LossyScale;
                localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            EngineLoop.RefreshActive(gameObject);
        }

        /// <summary>Moves this under p (null: a root) with no change to the local values.</summary>
        internal void AttachTo(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws the List indexer's ArgumentOutOfRangeException in this
        /// stub, whereas Unity throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            // A root has no sibling list in this stub, so the call does nothing; in Unity it moves
            // the object among the scene's root objects.
            if (parentTransform is null) return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        /// <summary>The child with this name, or a descendant by a "a/b" path.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current is null) return null;
            }
            return current;
        }

        /// <summary>Moves along this transform's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        /// <summary>AddComponent&lt;RectTransform&gt;: this object's Transform becomes a RectTransform in place.</summary>
        internal RectTransform ChangeToRectTransform()
        {
            RectTransform r = new RectTransform { localPosition = localPosition, localRotation = localRotation, localScale = localScale };
            r.gameObject = gameObject;
            r.parentTransform = parentTransform;
            if (parentTransform is not null) parentTransform.children[parentTransform.children.IndexOf(this)] = r;
            foreach (Transform child in children)
            {
                child.parentTransform = r;
                r.children.Add(child);
            }
            gameObject.components[gameObject.components.IndexOf(this)] = r;
            gameObject.transform = r;
            destroyed = true;
            return r;
        }
    }
}
