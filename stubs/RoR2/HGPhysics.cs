// Stand-in for RoR2 (absent here): HGPhysics, pooled physics overlap queries (served by UnityEngine.Physics).
using UnityEngine;

namespace RoR2
{
    public static partial class HGPhysics
    {
        public static int OverlapBox(out Collider[] colliders, Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            colliders = Physics.OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction);
            return colliders.Length;
        }

        public static int OverlapSphere(out Collider[] colliders, Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            colliders = Physics.OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            return colliders.Length;
        }

        /// <summary>
        /// Empty here, as each query returns a fresh array; RoR2 hands pooled results back.
        /// </summary>
        public static void ReturnResults(Collider[] colliders) { }
    }
}
