// Stand-in for RoR2 (absent here): LocalNavigator, an AI body's short-range steering toward a target position.
using UnityEngine;

namespace RoR2
{
    public partial class LocalNavigator
    {
        public bool allowWalkOffCliff = true;
        public Vector3 targetPosition;
        public Vector3 moveVector { get; private set; }
        public float avoidanceDistance = 1f;

        public void Update(Vector3 currentPosition)
        {
            Vector3 delta = targetPosition - currentPosition;
            delta.y = 0f;
            moveVector = delta.sqrMagnitude > avoidanceDistance * avoidanceDistance ? delta.normalized : Vector3.zero;
        }
    }
}
