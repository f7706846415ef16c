// Stand-in for the Input System's Mouse: the one mouse, whose pointer position a host or test sets.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        /// <summary>The pointer position in screen pixels.</summary>
        public Vector2Control position { get; } = new Vector2Control();
    }
}
