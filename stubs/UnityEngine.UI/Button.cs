// Stand-in for Unity UI's Button: a click (a host or test clicking it) on an interactable button
// invokes onClick; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
