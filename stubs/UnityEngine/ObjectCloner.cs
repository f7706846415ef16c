// Stand-in for Unity's Instantiate machinery: copies an object, or a GameObject with its components
// and children, the way Unity's serialization does. Copied are the serialized fields: public or
// [SerializeField], not static, readonly or [NonSerialized]; in the engine stand-ins also public
// auto-properties (their native state). Arrays, lists and [Serializable] classes are copied deep,
// references to objects inside the cloned hierarchy point at their clones, other fields keep what
// the clone's constructor gave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = (Object)NewInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) EngineLoop.Created(so);
                return copy;
            }
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject root = Build(source, map, pairs);
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
            Transform t = root.transform;
            if (placed || parent != null) t.AttachTo(parent);
            if (placed)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null)
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
            }
            root.name = source.name + "(Clone)";
            EngineLoop.Register(root);
            EngineLoop.RefreshActive(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject Build(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            Transform t = source.transform is RectTransform ? new RectTransform() : new Transform();
            GameObject go = new GameObject(source.name, t) { layer = source.layer, hideFlags = source.hideFlags };
            go.activeSelfFlag = source.activeSelfFlag;
            map[source] = go;
            map[source.transform] = t;
            pairs.Add((source.transform, t));
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)NewInstance(c.GetType());
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                if (!child.gameObject.destroyed) Build(child.gameObject, map, pairs).transform.AttachTo(t);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (TryCopy(f.GetValue(from), map, depth, out object value)) f.SetValue(to, value);
            }
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == engine && IsPublicAutoProperty(t, f))
                        list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsPublicAutoProperty(Type t, FieldInfo f)
        {
            if (!f.Name.StartsWith("<")) return false;
            PropertyInfo p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            return p != null && p.GetMethod != null && p.GetMethod.IsPublic;
        }

        /// <summary>The value for the clone; false when the field is not one Unity serializes.</summary>
        static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            // A null field stays null in the clone; Unity instead fills a null field of a
            // [Serializable] class type (without [SerializeReference]) with a new instance.
            if (value is null || value is string) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) copy = mapped;
                return true;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return true;
            if (value is Delegate || depth >= 10) return false;
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    if (TryCopy(source.GetValue(i), map, depth + 1, out object element)) array.SetValue(element, i);
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(TryCopy(item, map, depth + 1, out object element) ? element : null);
                }
                copy = list;
                return true;
            }
            if (type.Assembly == typeof(object).Assembly || (type.Attributes & TypeAttributes.Serializable) == 0)
                return type.IsValueType;
            // The copy takes the value's runtime type, so a subclass stored in a field of its base
            // type stays a subclass; Unity, without [SerializeReference], serializes by the
            // field's declared type and gives a base-class object.
            copy = type.IsValueType ? value : NewInstance(type);
            CopyFields(value, copy, map, depth + 1);
            return true;
        }
    }
}
