// Stand-in for RoR2 (absent here): RttManager, per-connection round-trip times (0 here: nothing crosses a machine).
using System.Collections.Generic;
using UnityEngine.Networking;

namespace RoR2.Networking
{
    public static partial class RttManager
    {
        private static readonly Dictionary<NetworkConnection, float> rtts = new Dictionary<NetworkConnection, float>();
        public static float GetConnectionFixedSmoothedRtt(NetworkConnection connection) => rtts.TryGetValue(connection, out float rtt) ? rtt : 0f;
    }
}
