// Stand-in for URP's Light2D (UnityEngine.Rendering.Universal): a 2D light that holds the cookie
// sprite set on it; nothing is lit.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Sprite lightCookieSprite { get; set; }
    }
}
