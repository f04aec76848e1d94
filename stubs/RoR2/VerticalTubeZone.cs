// Stand-in for RoR2 (absent here): VerticalTubeZone, an upright cylinder zone (radius, and a height above and below its centre).
using UnityEngine;

namespace RoR2
{
    public partial class VerticalTubeZone : MonoBehaviour
    {
        public float radius = 10f;
        public float heightAbove = 20f;
        public float heightBelow = 20f;

        public bool IsInBounds(Vector3 position)
        {
            Vector3 center = transform.position;
            float dy = position.y - center.y;
            if (dy > heightAbove || dy < -heightBelow) return false;
            float dx = position.x - center.x, dz = position.z - center.z;
            return dx * dx + dz * dz <= radius * radius;
        }
    }
}
