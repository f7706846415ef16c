// Stand-in for Unity UI's Image: a UI image component; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}
