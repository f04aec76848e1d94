// Stand-in for Unity networking (absent here): NetworkWriter, real binary serialization into a growing buffer.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkWriter
    {
        byte[] m_Buffer = new byte[64];
        int m_Position;

        public NetworkWriter() { }
        public NetworkWriter(byte[] buffer) { m_Buffer = buffer; }

        public short Position => (short)m_Position;
        public byte[] ToArray() { var copy = new byte[m_Position]; Array.Copy(m_Buffer, copy, m_Position); return copy; }
        public void SeekZero() { m_Position = 0; }

        void Put(byte value)
        {
            if (m_Position >= m_Buffer.Length) Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
            m_Buffer[m_Position++] = value;
        }
        void PutLittleEndian(ulong value, int bytes) { for (int i = 0; i < bytes; i++) Put((byte)(value >> (8 * i))); }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        /// <summary>
        /// Writes 7-bit groups, lowest first, with the high bit meaning more follow (300 gives 0xAC
        /// 0x02); Unity's packed format keys on the first byte instead.
        /// </summary>
        public void WritePackedUInt64(ulong value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                Put(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }

        public void Write(byte value) => Put(value);
        public void Write(sbyte value) => Put((byte)value);
        public void Write(bool value) => Put(value ? (byte)1 : (byte)0);
        public void Write(char value) => PutLittleEndian(value, 2);
        public void Write(short value) => PutLittleEndian((ushort)value, 2);
        public void Write(ushort value) => PutLittleEndian(value, 2);
        public void Write(int value) => PutLittleEndian((uint)value, 4);
        public void Write(uint value) => PutLittleEndian(value, 4);
        public void Write(long value) => PutLittleEndian((ulong)value, 8);
        public void Write(ulong value) => PutLittleEndian(value, 8);
        public void Write(float value) => Write(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
        public void Write(double value) => Write((ulong)BitConverter.DoubleToInt64Bits(value));
        /// <summary>
        /// Null writes 0, other strings their UTF-8 byte count plus one, then the bytes; Unity
        /// writes a two-byte length.
        /// </summary>
        public void Write(string value)
        {
            if (value == null) { WritePackedUInt32(0u); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)bytes.Length + 1u);
            foreach (var b in bytes) Put(b);
        }
        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Vector4 value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(Color32 value) { Put(value.r); Put(value.g); Put(value.b); Put(value.a); }
        public void Write(Rect value) { Write(value.x); Write(value.y); Write(value.width); Write(value.height); }
        public void Write(Ray value) { Write(value.origin); Write(value.direction); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(NetworkIdentity value) => Write(value != null ? value.netId : NetworkInstanceId.Zero);
        /// <summary>
        /// An object without a NetworkIdentity is written as 0 silently; Unity also logs an error.
        /// </summary>
        public void Write(GameObject value)
        {
            var identity = value != null ? value.GetComponent<NetworkIdentity>() : null;
            Write(identity != null ? identity.netId : NetworkInstanceId.Zero);
        }
        public void Write(Transform value) => Write(value != null ? value.gameObject : null);
        public void Write(byte[] buffer, int count) => Write(buffer, 0, count);
        public void Write(byte[] buffer, int offset, int count) { for (int i = 0; i < count; i++) Put(buffer[offset + i]); }
    }
}
