// Stand-in for TextMeshPro's TMP_Text: a text component that holds its text, colour, font and font
// size (no rendering).
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
    }
}
