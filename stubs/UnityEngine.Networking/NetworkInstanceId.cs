// Stand-in for Unity networking (absent here): NetworkInstanceId, the id of a networked object.
using System;

namespace UnityEngine.Networking
{
    [Serializable]
    public partial struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint m_Value;

        public NetworkInstanceId(uint value) { m_Value = value; }

        public uint Value => m_Value;
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public static NetworkInstanceId Zero => new NetworkInstanceId(0u);
        public bool IsEmpty() => m_Value == 0u;

        public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value == c2.m_Value;
        public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value != c2.m_Value;
        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && other.m_Value == m_Value;
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
    }
}
