// Stand-in for Unity UI's Image: a UI image component that holds its sprite and colour; nothing is
// drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
