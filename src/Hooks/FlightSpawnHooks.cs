using PhainonMod.Content;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    // Spawns around an airborne Khaslana. When an approximate placement on
    // him fails (server only, Ground or Air cards, Khaslana not grounded),
    // the spawn is retried once at another point without the target:
    //   Ground: the ground straight below him, if more than MinDrop below.
    //   Air: the nearest air node matching the card's hull and flags, if more
    //     than MinDrop away.
    // The rule's target and position are restored afterwards.
    internal static class FlightSpawnHooks
    {
        private const float RayStartLift = 1f;
        private const float RayLength = 1000f;
        private const float MinDrop = 10f;

        private static bool warned;

        internal static void Init()
        {
            On.RoR2.CombatDirector.Spawn_SpawnArgs += OnSpawn;
            Log.Info(
                "FlightSpawnHooks: spawns re-centre under an airborne Khaslana on a failed placement (Ground: the ground below; Air: the nearest air node).");
        }

        private static bool OnSpawn(On.RoR2.CombatDirector.orig_Spawn_SpawnArgs orig, CombatDirector self,
                                    CombatDirector.SpawnArgs spawnArgs)
        {
            // The normal attempt always runs first; re-centring is tried only after it fails, and
            // only on the server.
            bool result = orig(self, spawnArgs);
            if (result || !NetworkServer.active)
            {
                return result;
            }

            try
            {
                DirectorPlacementRule rule = spawnArgs.placementRule;
                // Only Approximate placements are re-centred; any other mode keeps its result.
                if (rule is null || rule.placementMode != DirectorPlacementRule.PlacementMode.Approximate)
                {
                    return result;
                }

                SpawnCard card = spawnArgs.spawnCard;
                if (!card)
                {
                    return result;
                }

                bool air = card.nodeGraphType == MapNodeGroup.GraphType.Air;
                if (!air && card.nodeGraphType != MapNodeGroup.GraphType.Ground)
                {
                    return result;
                }

                Transform target = rule.spawnOnTarget;
                if (!target || !target.TryGetComponent(out CharacterBody body)
                    || !PhainonContent.IsKhaslana(body))
                {
                    return result;
                }

                CharacterMotor motor = body.characterMotor;
                // A body without a motor counts as airborne.
                if (motor && motor.isGrounded)
                {
                    return result;
                }

                Vector3 snap;
                float drop;
                if (air)
                {
                    if (!TryNearestAirNode(body, card, out snap))
                    {
                        return result;
                    }

                    // For air nodes the drop is the straight-line distance from corePosition, not
                    // a vertical fall.
                    drop = Vector3.Distance(snap, body.corePosition);
                }
                else
                {
                    // The ray starts 1 above the feet so ground level with the feet is still hit;
                    // subtracting the lift gives the drop below the feet, e.g. hit distance 25
                    // gives drop 24, and the full reach below the feet is RayLength.
                    Vector3 rayStart = body.footPosition + Vector3.up * RayStartLift;
                    if (!Physics.Raycast(rayStart, Vector3.down, out RaycastHit ground,
                                         RayLength + RayStartLift,
                                         LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        return result;
                    }

                    snap = ground.point;
                    drop = ground.distance - RayStartLift;
                }

                // A snap point 10 or less away is not retried; the first failure stands.
                if (drop <= MinDrop)
                {
                    return result;
                }

                // Retry at the snap point without the target, with the real
                // position restored whatever the inner attempt returns.
                Vector3 position = rule.position;
                rule.position = snap;
                rule.spawnOnTarget = null;
                bool retried;
                try
                {
                    // orig does not re-enter this hook, so there is at most one retry per spawn.
                    retried = orig(self, spawnArgs);
                }
                finally
                {
                    // The rule object belongs to the caller; without this restore, later spawns
                    // using the same rule would lose their target and position.
                    rule.spawnOnTarget = target;
                    rule.position = position;
                }

                return retried;
            }
            catch (System.Exception exception)
            {
                // warned is never reset, so only the first exception per process is logged; every
                // exception keeps the original result.
                if (!warned)
                {
                    warned = true;
                    Log.Warning(
                        $"FlightSpawnHooks: re-centre failed, original placement result kept (logged once per launch): {exception}");
                }

                return result;
            }
        }

        // The air node closest to the body that matches the card's hull and
        // flags; false when the scene has no air graph.
        private static bool TryNearestAirNode(CharacterBody body, SpawnCard card, out Vector3 position)
        {
            position = default;
            SceneInfo scene = SceneInfo.instance;
            NodeGraph graph = scene ? scene.GetNodeGraph(MapNodeGroup.GraphType.Air) : null;
            if (!graph)
            {
                return false;
            }

            NodeGraph.NodeIndex node = graph.FindClosestNodeWithFlagConditions(
                                                 body.corePosition, card.hullSize, card.requiredFlags,
                                                 card.forbiddenFlags, false);
            // This bool alone decides whether a retry happens.
            return graph.GetNodePosition(node, out position);
        }
    }
}
