// Stand-in for Unity UI's RawImage: a UI image that holds its texture; nothing is drawn.
namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}
