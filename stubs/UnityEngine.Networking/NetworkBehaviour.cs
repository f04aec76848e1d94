// Stand-in for Unity networking (absent here): NetworkBehaviour, a MonoBehaviour that answers as the hosting player's (server, client, authority).
namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public partial class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity m_Identity;

        NetworkIdentity Identity => m_Identity != null && m_Identity.gameObject == gameObject ? m_Identity : (m_Identity = GetComponent<NetworkIdentity>());
        /// <summary>
        /// Both follow whether a server or client is running at all, unlike Unity networking, which
        /// asks this object's NetworkIdentity.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => Identity != null && Identity.isLocalPlayer;
        public bool hasAuthority => Identity == null || Identity.hasAuthority;
        public bool localPlayerAuthority => Identity != null && Identity.localPlayerAuthority;
        public NetworkInstanceId netId => Identity != null ? Identity.netId : NetworkInstanceId.Zero;
        public short playerControllerId => Identity != null ? Identity.playerControllerId : (short)-1;
        public NetworkConnection connectionToClient => Identity?.connectionToClient;
        public NetworkConnection connectionToServer => Identity?.connectionToServer;
        public uint syncVarDirtyBits { get; private set; }

        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }
}
