// Stand-in for Mirror's NetworkWriter, NetworkWriterPooled and NetworkWriterPool: the byte buffer
// that weaver output writes remote-call arguments into.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkWriter
    {
        readonly List<byte> buffer = new List<byte>();

        internal void Reset() { buffer.Clear(); }
        internal byte[] ToArray() { return buffer.ToArray(); }

        void WriteFloat(float value) { buffer.AddRange(BitConverter.GetBytes(value)); }

        public void WriteBool(bool value) { buffer.Add(value ? (byte)1 : (byte)0); }
        public void WriteInt(int value) { buffer.AddRange(BitConverter.GetBytes(value)); }
        public void WriteVector3(Vector3 value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); }
        public void WriteColor(Color value) { WriteFloat(value.r); WriteFloat(value.g); WriteFloat(value.b); WriteFloat(value.a); }
    }

    /// <summary>A writer taken from NetworkWriterPool.</summary>
    public class NetworkWriterPooled : NetworkWriter
    {
    }

    public static class NetworkWriterPool
    {
        static readonly Stack<NetworkWriterPooled> pool = new Stack<NetworkWriterPooled>();

        /// <summary>An empty writer, reused if one was returned.</summary>
        public static NetworkWriterPooled Get()
        {
            NetworkWriterPooled writer = pool.Count > 0 ? pool.Pop() : new NetworkWriterPooled();
            writer.Reset();
            return writer;
        }

        public static void Return(NetworkWriterPooled writer)
        {
            pool.Push(writer);
        }
    }
}
