// Stand-in for RoR2 (absent here): Wave, a sine wave (used for camera shakes).
using UnityEngine;

namespace RoR2
{
    public partial struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
        public float Evaluate(float t) => Mathf.Sin(2f * Mathf.PI * (frequency * t + cycleOffset)) * amplitude;
    }
}
