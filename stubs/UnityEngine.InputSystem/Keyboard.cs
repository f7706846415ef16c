// Stand-in for the Input System's Keyboard: the one keyboard, whose keys a host or test presses.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl tabKey { get; } = new KeyControl();
    }
}
