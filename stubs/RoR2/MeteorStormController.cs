// Stand-in for RoR2 (absent here): MeteorStormController, a meteor storm's settings (warning, travel and impact effects, blast radius); holds what is set on it.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class MeteorStormController : NetworkBehaviour
    {
        public GameObject warningEffectPrefab;
        public GameObject travelEffectPrefab;
        public float travelEffectDuration;
        public GameObject impactEffectPrefab;
        public float blastRadius;
        public float impactDelay;
        public GameObject owner;
    }
}
