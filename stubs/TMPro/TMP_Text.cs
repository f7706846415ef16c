// Stand-in for TextMeshPro's TMP_Text: a text component that holds its text, colour, font and font
// size (no rendering); ForceMeshUpdate lays the text out into textInfo (TMP_TextInfo).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        /// <summary>
        /// This stub adds a RectTransform on every read, where TextMeshPro returns the object's
        /// existing one.
        /// </summary>
        public RectTransform rectTransform => gameObject.AddComponent<RectTransform>();

        public void ForceMeshUpdate()
        {
            List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>();
            List<TMP_LineInfo> lines = new List<TMP_LineInfo>();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            foreach (Match link in Regex.Matches(text, "<link=\"?([^\">]*)\"?>"))
            {
                links.Add(new TMP_LinkInfo { linkID = link.Groups[1].Value });
            }
            // Lines break only at '\n', unlike TextMeshPro's wrapping, and even the last line gets
            // a '\n' character.
            foreach (string line in Regex.Replace(text, "<[^>]*>", "").Split('\n'))
            {
                lines.Add(new TMP_LineInfo { firstCharacterIndex = characters.Count, baseline = -fontSize * (lines.Count + 1), lineHeight = fontSize });
                foreach (char c in line + "\n")
                {
                    characters.Add(new TMP_CharacterInfo { character = c });
                }
            }
            textInfo.characterInfo = characters.ToArray();
            textInfo.lineInfo = lines.ToArray();
            textInfo.linkInfo = links.ToArray();
            textInfo.linkCount = links.Count;
        }
    }
}
