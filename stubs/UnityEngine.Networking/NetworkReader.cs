// Stand-in for Unity networking (absent here): NetworkReader, reading back what NetworkWriter wrote.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkReader
    {
        readonly byte[] m_Buffer;
        readonly int m_Length;
        int m_Position;

        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(byte[] buffer) { m_Buffer = buffer; m_Length = buffer.Length; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public uint Position => (uint)m_Position;
        public int Length => m_Length;
        public void SeekZero() { m_Position = 0; }

        byte Take()
        {
            if (m_Position >= m_Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
            return m_Buffer[m_Position++];
        }
        ulong TakeLittleEndian(int bytes)
        {
            ulong value = 0;
            for (int i = 0; i < bytes; i++) value |= (ulong)Take() << (8 * i);
            return value;
        }

        public uint ReadPackedUInt32() => (uint)ReadPackedUInt64();
        /// <summary>
        /// This stub reads 7-bit groups, lowest first, while the high bit is set; Unity's packed
        /// format keys on the first byte instead, so the bytes differ.
        /// </summary>
        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = Take();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }

        public byte ReadByte() => Take();
        public bool ReadBoolean() => Take() != 0;
        public uint ReadUInt32() => (uint)TakeLittleEndian(4);
        public float ReadSingle() => BitConverter.ToSingle(BitConverter.GetBytes(ReadUInt32()), 0);
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            return id.IsEmpty() ? null : NetworkServer.FindLocalObject(id);
        }
        public override string ToString() => $"NetBuf sz:{m_Length} pos:{m_Position}";
    }
}
