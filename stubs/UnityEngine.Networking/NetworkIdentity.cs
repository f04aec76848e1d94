// Stand-in for Unity networking (absent here): NetworkIdentity, which takes a netId from a counter once its object is live.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed partial class NetworkIdentity : MonoBehaviour
    {
        static uint s_NextNetId;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Live = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        NetworkInstanceId m_NetId;

        public NetworkInstanceId netId => m_NetId;
        public bool localPlayerAuthority { get; set; }
        public bool isServer => NetworkServer.active && !m_NetId.IsEmpty();
        public bool isClient => NetworkClient.active;
        public bool hasAuthority => clientAuthorityOwner != null ? clientAuthorityOwner == ClientScene.readyConnection : NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
        public short playerControllerId { get; internal set; } = -1;
        public NetworkConnection clientAuthorityOwner { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer => ClientScene.readyConnection;

        internal void EnsureNetId()
        {
            if (!m_NetId.IsEmpty() && s_Live.TryGetValue(m_NetId, out var owner) && owner == this) return;
            m_NetId = new NetworkInstanceId(++s_NextNetId);
            s_Live[m_NetId] = this;
        }

        internal static GameObject FindLive(NetworkInstanceId netId)
        {
            if (s_Live.TryGetValue(netId, out var identity) && identity) return identity.gameObject;
            return null;
        }

        /// <summary>
        /// Unlike Unity, where netId stays empty until NetworkServer.Spawn, this stub numbers each
        /// object as it awakes.
        /// </summary>
        void Awake()
        {
            m_NetId = default;
            EnsureNetId();
        }

        void OnDestroy() { if (s_Live.TryGetValue(m_NetId, out var owner) && (object)owner == this) s_Live.Remove(m_NetId); }

        public void AssignClientAuthority(NetworkConnection conn) { clientAuthorityOwner = conn; }
        /// <summary>
        /// This stub ignores conn and clears any owner; Unity's returns a bool and refuses a
        /// connection that is not the owner.
        /// </summary>
        public void RemoveClientAuthority(NetworkConnection conn) { clientAuthorityOwner = null; }
    }
}
