// Stand-in for R2API (absent here): sending a network message; in this single process it is handled here, on each receiving side.
using UnityEngine.Networking;

namespace R2API.Networking.Interfaces
{
    public static partial class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination) => NetworkingAPI.Deliver(message, destination);
        public static void Send(this INetMessage message, NetworkConnection target) => NetworkingAPI.Deliver(message, target);
    }
}
