// Stand-in for Unity UI's Toggle: a check box that holds isOn; a click (a host or test clicking it)
// flips it and raises onValueChanged with the new value; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        public bool isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public void SetIsOnWithoutNotify(bool value)
        {
            isOn = value;
        }

        /// <summary>What a click does: the value flips and the listeners hear it.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !isOn;
            onValueChanged.Invoke(isOn);
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }
}
