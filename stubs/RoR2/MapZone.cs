// Stand-in for RoR2 (absent here): MapZone, an out-of-bounds zone: bodies that fall below it are teleported back to the nearest ground node.
using System;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public partial class MapZone : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyTeleportGlobal;

        private void FixedUpdate()
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (body && body.transform.position.y < transform.position.y) TeleportBody(body);
        }

        public void TeleportBody(CharacterBody body)
        {
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(MapNodeGroup.GraphType.Ground) : null;
            Vector3 target = Vector3.zero;
            if (graph) graph.GetNodePosition(graph.FindClosestNode(body.transform.position, body.hullClassification), out target);
            body.transform.position = target;
            onBodyTeleportGlobal?.Invoke(body);
        }
    }
}
