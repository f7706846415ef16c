// Stand-in for UnityEngine's ColorUtility: colour to "RRGGBBAA" hex text.
namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color) =>
            $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}{Byte(color.a):X2}";

        static int Byte(float channel) => (int)System.Math.Round(Mathf.Clamp01(channel) * 255f);
    }
}
