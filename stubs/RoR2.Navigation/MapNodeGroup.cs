// Stand-in for RoR2 (absent here): MapNodeGroup, a scene's node group; holds its graph type and the baked NodeGraph.
using UnityEngine;

namespace RoR2.Navigation
{
    public partial class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground, Air, Rail, Count }
        public GraphType graphType;
    }
}
