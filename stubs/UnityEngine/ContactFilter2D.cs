// Stand-in for UnityEngine's ContactFilter2D: which colliders a collider overlap query keeps.
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }
}
