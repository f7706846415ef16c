// Stand-in for FMOD's ATTRIBUTES_3D: where in the world a sound event plays.
namespace FMOD
{
    public struct ATTRIBUTES_3D
    {
        public UnityEngine.Vector3 position;
    }
}
