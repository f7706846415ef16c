// Stand-in for the Input System's InputAction: a named action holding its current value, which a
// host or test sets (as a device would); setting raises started and performed, and going back to
// the default value raises canceled, each with a CallbackContext that reads the value.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        object value;

        public InputAction(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return value is TValue typed ? typed : default;
        }

        /// <summary>The device's part: the control bound to this action now gives newValue.</summary>
        public void Set<TValue>(TValue newValue) where TValue : struct
        {
            bool wasActive = value != null;
            value = newValue.Equals(default(TValue)) ? null : (object)newValue;
            CallbackContext context = new CallbackContext(this);
            if (value != null)
            {
                if (!wasActive) started?.Invoke(context);
                performed?.Invoke(context);
            }
            else if (wasActive)
            {
                canceled?.Invoke(context);
            }
        }

        public struct CallbackContext
        {
            public CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }
}
