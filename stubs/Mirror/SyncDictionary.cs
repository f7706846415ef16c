// Stand-in for Mirror's SyncDictionary: a dictionary the server changes and clients mirror; on the
// host every change raises Callback at once, as Mirror does for the host client.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }

        readonly Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        /// <summary>(operation, key, item) after each change; the removed item on OP_REMOVE.</summary>
        public Action<Operation, TKey, TValue> Callback;

        public int Count => objects.Count;
        public IEnumerable<TKey> Keys => objects.Keys;
        public IEnumerable<TValue> Values => objects.Values;

        public TValue this[TKey key]
        {
            get { return objects[key]; }
            set
            {
                Operation op = objects.ContainsKey(key) ? Operation.OP_SET : Operation.OP_ADD;
                objects[key] = value;
                Callback?.Invoke(op, key, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            objects.Add(key, value);
            Callback?.Invoke(Operation.OP_ADD, key, value);
        }

        public bool Remove(TKey key)
        {
            if (!objects.Remove(key, out TValue item)) return false;
            Callback?.Invoke(Operation.OP_REMOVE, key, item);
            return true;
        }

        public void Clear()
        {
            objects.Clear();
            Callback?.Invoke(Operation.OP_CLEAR, default(TKey), default(TValue));
        }

        public bool ContainsKey(TKey key) { return objects.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return objects.TryGetValue(key, out value); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
