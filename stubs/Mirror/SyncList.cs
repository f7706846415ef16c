// Stand-in for Mirror's SyncList: a list the server changes and clients mirror; on the host every
// change raises Callback at once, as Mirror does for the host client.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

        readonly List<T> objects = new List<T>();

        /// <summary>(operation, index, old item, new item) after each change.</summary>
        public Action<Operation, int, T, T> Callback;

        public int Count => objects.Count;

        public T this[int i]
        {
            get { return objects[i]; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(objects[i], value)) return;
                T oldItem = objects[i];
                objects[i] = value;
                Callback?.Invoke(Operation.OP_SET, i, oldItem, value);
            }
        }

        public void Add(T item)
        {
            objects.Add(item);
            Callback?.Invoke(Operation.OP_ADD, objects.Count - 1, default(T), item);
        }

        public bool Contains(T item) { return objects.Contains(item); }

        public void RemoveAt(int index)
        {
            T oldItem = objects[index];
            objects.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index, oldItem, default(T));
        }

        public bool Remove(T item)
        {
            int index = objects.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            objects.Clear();
            Callback?.Invoke(Operation.OP_CLEAR, 0, default(T), default(T));
        }

        public IEnumerator<T> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
