// Stand-in for Unity networking (absent here): NetworkServer; the player hosts, so the server is active in this process.
namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active { get; internal set; } = true;
        public static bool localClientActive => true;

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.FindLive(netId);
        public static bool Spawn(GameObject obj)
        {
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("SpawnObject " + obj.name + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj.name); return false; }
            identity.EnsureNetId();
            return true;
        }
        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (!Spawn(obj)) return false;
            var identity = obj.GetComponent<NetworkIdentity>();
            identity.clientAuthorityOwner = conn;
            identity.connectionToClient = conn;
            return true;
        }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
        public static void UnSpawn(GameObject obj) { }
    }
}
