// Stand-in for RoR2 (absent here): NodeGraph, a scene's navigation nodes (positions, flags, hull permissions) with plain distance queries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Navigation
{
    public partial class NodeGraph : ScriptableObject
    {
        [Serializable]
        public partial struct NodeIndex : IEquatable<NodeIndex>
        {
            public int nodeIndex;
            public NodeIndex(int nodeIndex) { this.nodeIndex = nodeIndex; }
            public bool Equals(NodeIndex other) => nodeIndex == other.nodeIndex;
            public override bool Equals(object obj) => obj is NodeIndex other && Equals(other);
            public override int GetHashCode() => nodeIndex;
            public static bool operator ==(NodeIndex a, NodeIndex b) => a.nodeIndex == b.nodeIndex;
            public static bool operator !=(NodeIndex a, NodeIndex b) => a.nodeIndex != b.nodeIndex;
        }

        [Serializable]
        public partial struct Node
        {
            public Vector3 position;
            public NodeFlags flags;
            public HullMask forbiddenHulls;
        }

        /// <summary>
        /// Only positions, flags and forbidden hulls are kept. The game's graph also holds the
        /// links between nodes, which this stub has none of.
        /// </summary>
        public Node[] nodes = Array.Empty<Node>();

        public static NodeGraph StandInCreate(IEnumerable<Vector3> positions, NodeFlags flags = NodeFlags.None)
        {
            var graph = CreateInstance<NodeGraph>();
            var list = new List<Node>();
            foreach (Vector3 position in positions) list.Add(new Node { position = position, flags = flags });
            graph.nodes = list.ToArray();
            return graph;
        }

        public int GetNodeCount() => nodes.Length;

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            if (nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < nodes.Length) { position = nodes[nodeIndex.nodeIndex].position; return true; }
            position = Vector3.zero;
            return false;
        }

        private bool Passes(int i, HullMask hullMask, NodeFlags requiredFlags, NodeFlags forbiddenFlags)
        {
            Node node = nodes[i];
            return (node.forbiddenHulls & hullMask) == 0 && (node.flags & requiredFlags) == requiredFlags && (node.flags & forbiddenFlags) == 0;
        }

        private static HullMask MaskOf(HullClassification hull) => (HullMask)(1 << (int)hull);

        public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity)
            => FindClosestNodeWithFlagConditions(position, hullClassification, NodeFlags.None, NodeFlags.None, false, maxDistance);

        public NodeIndex FindClosestNodeWithFlagConditions(Vector3 position, HullClassification hullClassification, NodeFlags requiredFlags, NodeFlags forbiddenFlags, bool preventOverhead, float maxDistance = float.PositiveInfinity)
        {
            HullMask mask = MaskOf(hullClassification);
            int best = -1;
            float bestSqr = maxDistance * maxDistance;
            for (int i = 0; i < nodes.Length; i++)
            {
                if (!Passes(i, mask, requiredFlags, forbiddenFlags)) continue;
                if (preventOverhead && nodes[i].position.y > position.y + 2f) continue;
                float sqr = (nodes[i].position - position).sqrMagnitude;
                if (sqr <= bestSqr) { bestSqr = sqr; best = i; }
            }
            return new NodeIndex(best);
        }

        public List<NodeIndex> FindNodesInRangeWithFlagConditions(Vector3 position, float minRange, float maxRange, HullMask hullMask, NodeFlags requiredFlags, NodeFlags forbiddenFlags, bool preventOverhead)
        {
            var found = new List<NodeIndex>();
            for (int i = 0; i < nodes.Length; i++)
            {
                if (!Passes(i, hullMask, requiredFlags, forbiddenFlags)) continue;
                if (preventOverhead && nodes[i].position.y > position.y + 2f) continue;
                float distance = (nodes[i].position - position).magnitude;
                if (distance >= minRange && distance <= maxRange) found.Add(new NodeIndex(i));
            }
            return found;
        }
    }
}
