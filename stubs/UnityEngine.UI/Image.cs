// Stand-in for Unity UI's Image: a UI image component that holds its sprite, colour and material;
// its rect is its object's RectTransform (every UI object has one) and its preferred size the sprite's pixel size (zero with
// no sprite); nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        private Material currentMaterial;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public float fillAmount { get; set; } = 1f;

        /// <summary>The material drawn with when none is set.</summary>
        public Material defaultMaterial { get; } = new Material();

        public Material material
        {
            get { return currentMaterial ? currentMaterial : defaultMaterial; }
            set { currentMaterial = value; }
        }

        public RectTransform rectTransform => gameObject.AddComponent<RectTransform>();

        public float preferredWidth => sprite ? sprite.rect.width : 0f;
        public float preferredHeight => sprite ? sprite.rect.height : 0f;
    }
}
