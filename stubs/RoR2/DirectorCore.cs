// Stand-in for RoR2 (absent here): DirectorCore, which turns a spawn request into a position (by its placement rule) and spawns the card.
using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public partial class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance { get; private set; }
        private void OnEnable() { if (!instance) instance = this; }
        private void OnDisable() { if (instance == this) instance = null; }

        public static bool TryPlace(DirectorSpawnRequest request, out Vector3 position)
        {
            DirectorPlacementRule rule = request.placementRule ?? new DirectorPlacementRule();
            SpawnCard card = request.spawnCard;
            position = rule.targetPosition;
            if (rule.placementMode == DirectorPlacementRule.PlacementMode.Direct) return true;
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(card.nodeGraphType) : null;
            if (!graph) return false;
            HullMask mask = (HullMask)(1 << (int)card.hullSize);
            // Every mode but Direct picks a random node in range here, NearestNode included, while
            // in RoR2 NearestNode takes the node closest to the target.
            List<NodeGraph.NodeIndex> nodes = graph.FindNodesInRangeWithFlagConditions(rule.targetPosition, rule.minDistance, rule.maxDistance, mask, card.requiredFlags, card.forbiddenFlags, rule.preventOverhead);
            if (nodes.Count == 0) return false;
            Xoroshiro128Plus rng = request.rng ?? (Run.instance ? Run.instance.spawnRng : new Xoroshiro128Plus((ulong)System.DateTime.UtcNow.Ticks));
            return graph.GetNodePosition(rng.NextElementUniform(nodes), out position);
        }
    }
}
