// Stand-in for RoR2 (absent here): TeleportHelper, moving an object to a spot, and finding a safe spot (a ground node) near a position for a body.
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public static partial class TeleportHelper
    {
        public static void TeleportGameObject(GameObject gameObject, Vector3 newPosition)
        {
            if (!gameObject) return;
            CharacterMotor motor = gameObject.GetComponent<CharacterMotor>();
            if (motor) motor.velocity = Vector3.zero;
            gameObject.transform.position = newPosition;
        }

        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            TeleportGameObject(body.gameObject, targetFootPosition + (body.transform.position - body.footPosition));
        }

        public static Vector3? FindSafeTeleportDestination(Vector3 characterFootPosition, CharacterBody characterBodyOrPrefabComponent, Xoroshiro128Plus rng)
        {
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(MapNodeGroup.GraphType.Ground) : null;
            if (!graph) return null;
            HullClassification hull = characterBodyOrPrefabComponent ? characterBodyOrPrefabComponent.hullClassification : HullClassification.Human;
            var nodes = graph.FindNodesInRangeWithFlagConditions(characterFootPosition, 0f, 30f, (HullMask)(1 << (int)hull), NodeFlags.None, NodeFlags.NoCharacterSpawn, false);
            if (nodes.Count == 0) return null;
            return graph.GetNodePosition(rng.NextElementUniform(nodes), out Vector3 position) ? position : (Vector3?)null;
        }
    }
}
