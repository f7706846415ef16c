// Stand-in for Unity UI's LayoutElement: holds the preferred height a layout gives its object.
namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }
}
