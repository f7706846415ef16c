// Stand-in for Mirror's SyncSet and SyncHashSet: a set the server changes and clients mirror; on the
// host every change raises Callback at once, as Mirror does for the host client.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncSet<T> : IEnumerable<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE }

        readonly HashSet<T> objects = new HashSet<T>();

        /// <summary>(operation, item) after each change.</summary>
        public Action<Operation, T> Callback;

        public bool Add(T item)
        {
            if (!objects.Add(item)) return false;
            Callback?.Invoke(Operation.OP_ADD, item);
            return true;
        }

        public void Clear()
        {
            objects.Clear();
            Callback?.Invoke(Operation.OP_CLEAR, default(T));
        }

        public IEnumerator<T> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SyncHashSet<T> : SyncSet<T>
    {
    }
}
