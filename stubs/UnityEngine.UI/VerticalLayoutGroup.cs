// Stand-in for Unity UI's VerticalLayoutGroup: marks an object whose children stack vertically; no
// layout pass.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
    }
}
