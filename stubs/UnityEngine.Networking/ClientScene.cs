// Stand-in for Unity networking (absent here): ClientScene, the client's view of networked objects (the same process here).
namespace UnityEngine.Networking
{
    public static partial class ClientScene
    {
        public static NetworkConnection readyConnection { get; internal set; } = new NetworkConnection { hostId = -1, connectionId = 0 };
        public static bool ready => readyConnection != null;
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.FindLive(netId);
    }
}
