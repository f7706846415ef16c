// Stand-in for UnityEngine's GameObject: a named object in the scene holding a Transform and other
// components, active or not, on a layer. Life-cycle calls on its components come from EngineLoop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        /// <summary>Whether the life cycle has seen this object as active in the hierarchy.</summary>
        internal bool activeSeen;
        /// <summary>Registered with EngineLoop (a clone under construction is not yet).</summary>
        internal bool live;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            transform = t;
            components.Add(t);
            EngineLoop.Register(this);
            EngineLoop.RefreshActive(this);
        }

        /// <summary>For Instantiate: an object built without a life cycle until the clone is complete.</summary>
        internal GameObject(string name, Transform t)
        {
            this.name = name;
            t.gameObject = this;
            transform = t;
            components.Add(t);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            activeSelfFlag = value;
            EngineLoop.RefreshActive(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named in RequireComponent is added here. Unity's
                // RequireComponent can name up to three types and adds each one that is missing.
                if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            if (componentType == typeof(RectTransform)) return transform as RectTransform ?? transform.ChangeToRectTransform();
            Component c = (Component)ObjectCloner.NewInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive, true);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive, false);

        T[] GetComponentsInChildren<T>(bool includeInactive, bool firstOnly)
        {
            List<T> list = new List<T>();
            Collect(transform, includeInactive, firstOnly, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, bool firstOnly, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T found)
                {
                    list.Add(found);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in t.children.ToArray())
            {
                Collect(child, includeInactive, firstOnly, list);
                if (firstOnly && list.Count > 0) return;
            }
        }

        /// <summary>The first active object with this name.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects)
            {
                // Only the whole name is compared here. Unity's GameObject.Find also accepts a
                // slash-separated path and follows it through the hierarchy.
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }
    }
}
