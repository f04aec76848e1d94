// Stand-in for RoR2 (absent here): CharacterNetworkTransform, the body's synced transform settings (one process: nothing to interpolate).
using UnityEngine;

namespace RoR2
{
    public partial class CharacterNetworkTransform : MonoBehaviour
    {
        public float positionTransmitInterval = 0.1f;
        public float interpolationFactor = 2f;
        public float interpolationDelay => positionTransmitInterval * interpolationFactor;
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
    }
}
