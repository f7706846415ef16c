// Stand-in for UnityEngine.Serialization's FormerlySerializedAsAttribute: marks a field's old
// serialized name (nothing is deserialized here).
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
