// Stand-in for RoR2 (absent here): RootMotionAccumulator, collects an animator's root motion for the body to take.
using UnityEngine;

namespace RoR2
{
    public partial class RootMotionAccumulator : MonoBehaviour
    {
        public Vector3 accumulatedRootMotion;
        public Quaternion accumulatedRootRotation = Quaternion.identity;
        public Vector3 ExtractRootMotion() { var m = accumulatedRootMotion; accumulatedRootMotion = Vector3.zero; return m; }
        public Quaternion ExtractRootRotation() { var r = accumulatedRootRotation; accumulatedRootRotation = Quaternion.identity; return r; }
    }
}
