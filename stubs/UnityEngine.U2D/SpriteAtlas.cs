// Stand-in for Unity's 2D namespace (UnityEngine.U2D): ExpShop names it in a using directive but
// calls nothing in it; a namespace of another assembly is only seen through a type in it, so the
// sprite atlas holds it.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
