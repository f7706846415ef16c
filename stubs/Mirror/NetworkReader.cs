// Stand-in for Mirror's NetworkReader: reads back, in order, what a NetworkWriter wrote.
using System;
using UnityEngine;

namespace Mirror
{
    public class NetworkReader
    {
        readonly byte[] data;
        int position;

        internal NetworkReader(byte[] data)
        {
            this.data = data;
        }

        byte[] Take(int count)
        {
            // Reading past the end throws IndexOutOfRangeException in this stub, while Mirror
            // throws EndOfStreamException.
            if (position + count > data.Length) throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + position + " past the end (" + data.Length + ")");
            byte[] bytes = new byte[count];
            Array.Copy(data, position, bytes, 0, count);
            position += count;
            return bytes;
        }

        float ReadFloat() { return BitConverter.ToSingle(Take(4), 0); }

        public bool ReadBool() { return Take(1)[0] != 0; }
        public int ReadInt() { return BitConverter.ToInt32(Take(4), 0); }
        public Vector2 ReadVector2() { return new Vector2(ReadFloat(), ReadFloat()); }
        public Vector3 ReadVector3() { return new Vector3(ReadFloat(), ReadFloat(), ReadFloat()); }
        public Color ReadColor() { return new Color(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat()); }
    }
}
