// Stand-in for RoR2 (absent here): SfxLocator, the sound event names a body plays on its own events (death, landing, spawning...).
using UnityEngine;

namespace RoR2
{
    public partial class SfxLocator : MonoBehaviour
    {
        public string deathSound;
    }
}
