// Stand-in for UnityEngine.Events: an event whose persistent listeners (an object, the name of its
// method and its static argument if one is set, as the inspector stores them) are serialized, so clones call their own objects; the
// listeners added by code (AddListener) are not serialized, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls)
            {
                if (call.target != null && !call.InvokeWithArgument())
                    call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes)?.Invoke(call.target, null);
            }
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        /// <summary>The static argument set in the inspector (bool, int, float or string), passed instead of the event's own; null for none.</summary>
        public object argument;

        internal bool InvokeWithArgument()
        {
            if (argument == null) return false;
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, new[] { argument.GetType() })?.Invoke(target, new[] { argument });
            return true;
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall call in persistentCalls)
            {
                if (call.target == null || call.InvokeWithArgument()) continue;
                // A listener that takes the argument gets it; one without parameters is called bare.
                MethodInfo method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, new[] { typeof(T0) });
                if (method != null) method.Invoke(call.target, new object[] { arg0 });
                else call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes)?.Invoke(call.target, null);
            }
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
