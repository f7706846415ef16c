// Stand-in for URP's Light2D (UnityEngine.Rendering.Universal): a 2D light that holds the cookie
// sprite and the intensity set on it; nothing is lit.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Sprite lightCookieSprite { get; set; }
        public float intensity { get; set; } = 1f;
    }
}
