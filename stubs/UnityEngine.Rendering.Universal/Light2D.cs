// Stand-in for URP's Light2D (UnityEngine.Rendering.Universal): a 2D light that holds the values
// set on it (cookie sprite, intensity, colour, radii, falloff); nothing is lit.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Sprite lightCookieSprite { get; set; }
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public float falloffIntensity { get; set; } = 0.5f;
    }
}
