// Stand-in for UnityEngine's Camera, Canvas and CanvasGroup: they hold the values set on them. A
// camera is orthographic, looking down z from its position, over a screen of pixelWidth x pixelHeight.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>A screen point in pixels (origin bottom left) on the world plane z = 0.</summary>
        internal Vector3 ScreenToWorldPoint(Vector2 screen)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * pixelWidth / pixelHeight;
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x / pixelWidth * 2f - 1f) * halfWidth, p.y + (screen.y / pixelHeight * 2f - 1f) * halfHeight, 0f);
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>The camera of a screen-space-camera canvas; null for an overlay canvas.</summary>
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}
