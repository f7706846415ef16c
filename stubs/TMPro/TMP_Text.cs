// Stand-in for TextMeshPro's TMP_Text: a text component that holds its text and colour (no rendering).
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
