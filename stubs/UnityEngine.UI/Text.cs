// Stand-in for Unity UI's legacy Text: a UI text component that holds its text; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
