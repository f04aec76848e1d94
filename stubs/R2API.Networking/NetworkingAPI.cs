// Stand-in for R2API (absent here): registered message types, delivered in this process (the player hosts).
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

        // Written to the wire and read back into a fresh message, which then handles itself once here.
        internal static void Deliver(INetMessage message)
        {
            Type type = message.GetType();
            if (!messageTypes.Contains(type))
                throw new InvalidOperationException(type.FullName + " is not a registered message type (NetworkingAPI.RegisterMessageType).");
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(type);
            received.Deserialize(new NetworkReader(writer.ToArray()));
            received.OnReceived();
        }
    }
}
