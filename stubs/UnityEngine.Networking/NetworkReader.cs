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
        public sbyte ReadSByte() => (sbyte)Take();
        public bool ReadBoolean() => Take() != 0;
        public char ReadChar() => (char)TakeLittleEndian(2);
        public short ReadInt16() => (short)TakeLittleEndian(2);
        public ushort ReadUInt16() => (ushort)TakeLittleEndian(2);
        public int ReadInt32() => (int)TakeLittleEndian(4);
        public uint ReadUInt32() => (uint)TakeLittleEndian(4);
        public long ReadInt64() => (long)TakeLittleEndian(8);
        public ulong ReadUInt64() => TakeLittleEndian(8);
        public float ReadSingle() => BitConverter.ToSingle(BitConverter.GetBytes(ReadUInt32()), 0);
        public double ReadDouble() => BitConverter.Int64BitsToDouble((long)ReadUInt64());
        public string ReadString()
        {
            uint length = ReadPackedUInt32();
            if (length == 0u) return null;
            var bytes = ReadBytes((int)length - 1);
            return Encoding.UTF8.GetString(bytes);
        }
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(Take(), Take(), Take(), Take());
        public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Ray ReadRay() => new Ray(ReadVector3(), ReadVector3());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            return id.IsEmpty() ? null : NetworkServer.FindLocalObject(id);
        }
        public NetworkIdentity ReadNetworkIdentity()
        {
            var go = ReadGameObject();
            return go != null ? go.GetComponent<NetworkIdentity>() : null;
        }
        public Transform ReadTransform()
        {
            var go = ReadGameObject();
            return go != null ? go.transform : null;
        }
        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = Take();
            return bytes;
        }
        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            return count == 0 ? new byte[0] : ReadBytes(count);
        }
        public override string ToString() => $"NetBuf sz:{m_Length} pos:{m_Position}";
    }
}
