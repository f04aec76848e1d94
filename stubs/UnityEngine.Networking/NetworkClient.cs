// Stand-in for Unity networking (absent here): NetworkClient; the hosting player is also its own client.
namespace UnityEngine.Networking
{
    public partial class NetworkClient
    {
        public static bool active { get; internal set; } = true;
    }
}
