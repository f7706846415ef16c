// Stand-in for UnityEngine.Events: an event whose persistent listeners (an object and the name of
// its method, as the inspector stores them) are serialized, so clones call their own objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall call in persistentCalls)
            {
                if (call.target != null)
                    call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, new[] { typeof(T0) })?.Invoke(call.target, new object[] { arg0 });
            }
        }
    }
}
