// Stand-in for RoR2 (absent here): PitchYawPair, a look direction as pitch and yaw in degrees.
using UnityEngine;

namespace RoR2
{
    public partial struct PitchYawPair
    {
        public float pitch;
        public float yaw;

        public PitchYawPair(float pitch, float yaw) { this.pitch = pitch; this.yaw = yaw; }

        public static PitchYawPair FromLookVector(Vector3 lookVector)
        {
            Vector3 flat = new Vector3(lookVector.x, 0f, lookVector.z);
            float yaw = Mathf.Atan2(lookVector.x, lookVector.z) * Mathf.Rad2Deg;
            float pitch = -Mathf.Atan2(lookVector.y, flat.magnitude) * Mathf.Rad2Deg;
            return new PitchYawPair(pitch, yaw);
        }

        public Quaternion ToRotation() => Quaternion.Euler(pitch, yaw, 0f);
    }
}
