// Stand-in for R2API (absent here): registered message types, delivered in this process, at the next frame, to the side they are sent to (the player hosts; remote clients are stood in for).
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    public static partial class NetworkingAPI
    {
        private static readonly HashSet<Type> messageTypes = new HashSet<Type>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => messageTypes.Add(typeof(TMessage));

        // To the server, and/or to every client (the host's own and each remote one that joined).
        internal static void Deliver(INetMessage message, NetworkDestination destination)
        {
            if ((destination & NetworkDestination.Server) != 0) Deliver(message, NetworkServer.StandInConnections[0]);
            if ((destination & NetworkDestination.Clients) != 0)
                foreach (NetworkConnection connection in NetworkServer.StandInConnections.ToArray()) Deliver(message, connection);
        }

        // Written to the wire when sent; read back into a fresh message at the start of the next frame, which then handles
        // itself once on the receiving side (each hop takes one frame).
        private static readonly List<(Type type, byte[] wire, NetworkConnection target)> pending = new List<(Type, byte[], NetworkConnection)>();

        static NetworkingAPI() => UnityEngine.StandIn.FrameStart += DeliverPending;

        internal static void Deliver(INetMessage message, NetworkConnection target)
        {
            Type type = message.GetType();
            if (!messageTypes.Contains(type))
                throw new InvalidOperationException(type.FullName + " is not a registered message type (NetworkingAPI.RegisterMessageType).");
            var writer = new NetworkWriter();
            message.Serialize(writer);
            pending.Add((type, writer.ToArray(), target));
        }

        private static void DeliverPending()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var (type, wire, target) in due)
            {
                var received = (INetMessage)Activator.CreateInstance(type);
                received.Deserialize(new NetworkReader(wire));
                NetworkServer.StandInAs(target, received.OnReceived);
            }
        }
    }
}
