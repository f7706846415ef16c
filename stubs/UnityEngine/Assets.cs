// Stand-in for UnityEngine's asset types that the code only passes around or reads a value of:
// Sprite (its rectangle in the texture), Material, Texture/Texture2D, RuntimeAnimatorController.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Rect rect { get; set; }
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }
}
