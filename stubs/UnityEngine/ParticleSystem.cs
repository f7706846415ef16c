// Stand-in for UnityEngine's ParticleSystem: holds its shape module's values; no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] Vector3 shapeScale = Vector3.one;
        [SerializeField] Vector3 shapePosition;

        /// <summary>A handle on this system's emitter shape, as in Unity: writes go to the system.</summary>
        public ShapeModule shape => new ShapeModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Vector3 scale
            {
                get { return system.shapeScale; }
                set { system.shapeScale = value; }
            }

            public Vector3 position
            {
                get { return system.shapePosition; }
                set { system.shapePosition = value; }
            }
        }
    }
}
