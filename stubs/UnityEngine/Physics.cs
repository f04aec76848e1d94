// Stand-in for Unity (absent here): Physics queries that find the live colliders in range by plain distance to their bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            var key = PairKey(collider1, collider2);
            if (ignore) s_IgnoredPairs.Add(key); else s_IgnoredPairs.Remove(key);
        }
        static (int, int) PairKey(Collider a, Collider b) { int x = a.GetInstanceID(), y = b.GetInstanceID(); return x < y ? (x, y) : (y, x); }

        internal static List<Collider> LiveColliders(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var result = new List<Collider>();
            foreach (var go in GameObject.s_All)
            {
                if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.m_Components)
                    if (c is Collider col && !col.m_Destroyed && col.enabled && (triggers || !col.isTrigger)) result.Add(col);
            }
            return result;
        }

        static Vector3 FaceNormal(Bounds b, Vector3 point)
        {
            Vector3 d = point - b.center, e = b.extents;
            float best = -1f; int axis = 1;
            for (int i = 0; i < 3; i++)
            {
                float f = e[i] > 0f ? Math.Abs(d[i]) / e[i] : (Math.Abs(d[i]) > 0f ? float.MaxValue : 0f);
                if (f > best) { best = f; axis = i; }
            }
            var n = Vector3.zero;
            n[axis] = d[axis] >= 0f ? 1f : -1f;
            return n;
        }

        internal static bool RayHitsCollider(Collider collider, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            // Hits are tested against the collider's axis-aligned bounds, not its real shape as in
            // Unity. A ray through the empty corner of a sphere collider's bounds therefore still
            // hits. For a sphere cast, Expand(radius * 2) grows each side by radius, which sweeps
            // a box with square corners rather than a rounded sphere.
            Bounds b = collider.bounds;
            if (radius > 0f) b.Expand(radius * 2f);
            if (b.Contains(origin)) return false;
            if (!b.IntersectRay(new Ray(origin, dir), out float distance) || distance > maxDistance) return false;
            Vector3 centre = origin + dir * distance;
            Bounds shape = collider.bounds;
            Vector3 normal = FaceNormal(b, centre);
            hit = new RaycastHit { m_Collider = collider, distance = distance, normal = normal, point = radius > 0f ? shape.ClosestPoint(centre) : centre };
            return true;
        }

        static RaycastHit[] CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in LiveColliders(layerMask, query))
                if (RayHitsCollider(c, origin, direction, radius, maxDistance, out var hit)) hits.Add(hit);
            // Sorting puts the nearest hit first, and CastFirst and the NonAlloc overloads depend
            // on this to keep the closest hits. Unity leaves the order of RaycastAll and NonAlloc
            // results undefined, so callers should not count on it there.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
        static bool CastFirst(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = CastAll(origin, radius, direction, maxDistance, layerMask, query);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, 0f, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, 0f, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(start, 0f, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(start, 0f, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(CastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var c in LiveColliders(layerMask, queryTriggerInteraction))
                if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.x == 0f && orientation.y == 0f && orientation.z == 0f && orientation.w == 0f) orientation = Quaternion.identity;
            // The rotated query box is replaced by the axis-aligned box around its eight corners.
            // Unity tests the oriented box itself, so with a non-identity rotation this can report
            // colliders that only touch the extra corner space.
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            var found = new List<Collider>();
            foreach (var c in LiveColliders(layerMask, queryTriggerInteraction))
                if (c.bounds.Intersects(box)) found.Add(c);
            return found.ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Length > 0;

        static float SegmentDistanceToBounds(Vector3 a, Vector3 b, Bounds bounds)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            Vector3 onSegment = a;
            Vector3 onBox = bounds.ClosestPoint(onSegment);
            // The loop alternates between the closest point on the segment and the closest point
            // on the box for a fixed 16 rounds, then also checks both ends. The result is
            // therefore an approximation taken against bounds, not the exact capsule-to-shape test
            // Unity performs.
            for (int i = 0; i < 16; i++)
            {
                float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(onBox - a, ab) / len2) : 0f;
                onSegment = a + ab * t;
                onBox = bounds.ClosestPoint(onSegment);
            }
            float best = (onBox - onSegment).magnitude;
            foreach (var p in new[] { a, b }) best = Math.Min(best, Mathf.Sqrt(bounds.SqrDistance(p)));
            return best;
        }
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var c in LiveColliders(layerMask, queryTriggerInteraction))
                if (SegmentDistanceToBounds(point0, point1, c.bounds) <= radius) found.Add(c);
            return found.ToArray();
        }
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;
    }
}
