// Stand-in for RoR2 (absent here): DirectorPlacementRule, where a director spawn goes (direct, or near a target/position on the node graph).
using UnityEngine;

namespace RoR2
{
    public partial class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, ApproximateSimple, NearestNode, Random }
        public PlacementMode placementMode;
        public Transform spawnOnTarget;
        public Vector3 position;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool preventOverhead;
        public Vector3 targetPosition => spawnOnTarget ? spawnOnTarget.position : position;
    }
}
