// Stand-in for TextMeshPro's TMP_InputField: a text field that holds its text and tells
// onValueChanged when the text is set; placeholder is the hint text's object; no keyboard focus.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        private string value = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public GameObject placeholder;

        public string text
        {
            get { return value; }
            set
            {
                this.value = value ?? "";
                onValueChanged.Invoke(this.value);
            }
        }

        public void Select()
        {
        }

        public void ActivateInputField()
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }
}
