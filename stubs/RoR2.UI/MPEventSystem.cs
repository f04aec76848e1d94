// Stand-in for RoR2 (absent here): MPEventSystem, the UI event system of one local player.
using UnityEngine;

namespace RoR2.UI
{
    public partial class MPEventSystem : MonoBehaviour
    {
        public LocalUser localUser;
    }
}
