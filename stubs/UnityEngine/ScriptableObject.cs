// Stand-in for UnityEngine's ScriptableObject: a data object outside the scene; CreateInstance runs
// its Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)ObjectCloner.NewInstance(type);
            EngineLoop.Created(so);
            return so;
        }
    }
}
