// Stand-in for Unity networking (absent here): NetworkConnection, a connection of the hosting player (all in one process).
namespace UnityEngine.Networking
{
    public partial class NetworkConnection
    {
        public int hostId { get; set; } = -1;
        public int connectionId { get; set; }
        public bool isReady { get; set; } = true;
        public string address { get; set; } = "localClient";
        public bool isConnected => true;
        public override string ToString() => $"hostId: {hostId} connectionId: {connectionId} isReady: {isReady}";
    }
}
