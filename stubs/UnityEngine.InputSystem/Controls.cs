// Stand-in for the Input System's controls: a key that reports the frame it was pressed in, and a
// two-axis value (the mouse position) that a host or test writes.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        int pressedFrame = -1;

        /// <summary>Presses the key; like the Input System's update at a frame's start, the next frame sees it.</summary>
        public void Press()
        {
            pressedFrame = Time.frameCount + 1;
        }

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }

    public class Vector2Control
    {
        Vector2 value;

        public void Set(Vector2 newValue)
        {
            value = newValue;
        }

        public Vector2 ReadValue()
        {
            return value;
        }
    }
}
