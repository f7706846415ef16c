// Stand-in for Unity UI's LayoutUtility: with no layout pass, a rect's preferred size on an axis
// (0 width, 1 height) is its own size.
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
        }
    }
}
