// Stand-in for RoR2 (absent here): what DotController.InflictDot needs.
using UnityEngine;

namespace RoR2
{
    public partial struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
        public float totalDamage;
    }
}
