// Stand-in for TextMeshPro's TMP_FontAsset: a font, known by its name.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
