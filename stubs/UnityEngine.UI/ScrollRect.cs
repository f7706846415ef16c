// Stand-in for Unity UI's ScrollRect: a scroll view that holds its content rect; nothing scrolls.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }
}
