// Stand-in for UnityEngine's Rigidbody2D: only named as a type by the callers (FMOD's attach call).
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
    }
}
