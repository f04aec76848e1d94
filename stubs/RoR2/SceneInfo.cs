// Stand-in for RoR2 (absent here): SceneInfo, the current scene's navigation graphs and SceneDef.
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public partial class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }
        public NodeGraph groundNodes;
        public NodeGraph airNodes;
        public NodeGraph railNodes;
        public SceneDef sceneDef;
        public MeshRenderer approximateMapBoundMesh;

        private void OnEnable() { if (!instance) instance = this; }
        private void OnDisable() { if (instance == this) instance = null; }

        public NodeGraph GetNodeGraph(MapNodeGroup.GraphType graphType) => graphType switch
        {
            MapNodeGroup.GraphType.Ground => groundNodes,
            MapNodeGroup.GraphType.Air => airNodes,
            MapNodeGroup.GraphType.Rail => railNodes,
            _ => null
        };

        public static void StandInSetInstance(SceneInfo info) => instance = info;
    }
}
