// Stand-in for RoR2 (absent here): NetworkManagerSystem, the game's network manager; in the stand-in the player hosts, so round trips are 0.
using UnityEngine;

namespace RoR2.Networking
{
    public partial class NetworkManagerSystem : MonoBehaviour
    {
        public static NetworkManagerSystem singleton { get; private set; }
        public float clientRttFixed;
        public float filteredClientRttFixed;
        private void Awake() => singleton = this;
        private void OnDestroy() { if (singleton == this) singleton = null; }
    }
}
