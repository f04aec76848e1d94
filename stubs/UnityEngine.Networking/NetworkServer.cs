// Stand-in for Unity networking (absent here): NetworkServer; the player hosts, so the server is active in this process.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active { get; internal set; } = true;

        // The clients' connections: the hosting player's own first, then remote clients that joined (StandInConnect).
        public static readonly List<NetworkConnection> StandInConnections = new List<NetworkConnection> { ClientScene.readyConnection };

        public static NetworkConnection StandInConnect()
        {
            var connection = new NetworkConnection { hostId = 0, connectionId = StandInConnections.Count, address = "remoteClient" };
            StandInConnections.Add(connection);
            return connection;
        }

        // Runs the action on one side of this process: the host's own connection is the server (with its local client),
        // a remote client's connection is that client (no server, its connection to the server ready). Restored after.
        public static void StandInAs(NetworkConnection connection, Action action)
        {
            bool wasActive = active;
            NetworkConnection wasReady = ClientScene.readyConnection;
            bool host = connection == null || connection == StandInConnections[0];
            active = host;
            ClientScene.readyConnection = host ? StandInConnections[0] : connection;
            try { action(); }
            finally { active = wasActive; ClientScene.readyConnection = wasReady; }
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.FindLive(netId);
        public static bool Spawn(GameObject obj)
        {
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("SpawnObject " + obj.name + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj.name); return false; }
            identity.EnsureNetId();
            return true;
        }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }
}
