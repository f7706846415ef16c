// Stand-in for TextMeshPro's laid-out text (TMP_TextInfo): the characters shown (rich-text tags
// left out), the lines (first character, baseline, height) and the <link="ID"> links of a text,
// as TMP_Text.ForceMeshUpdate lays it out: one line a line break, each a font size high.
namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex;
        public float baseline;
        public float lineHeight;
    }

    public struct TMP_LinkInfo
    {
        internal string linkID;

        public string GetLinkID()
        {
            return linkID;
        }
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int linkCount;
    }
}
