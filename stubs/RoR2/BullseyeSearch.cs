// Stand-in for RoR2 (absent here): BullseyeSearch, finds live bullseye hurt boxes by team, distance, angle and line of sight, sorted.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public partial class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        private struct Candidate
        {
            public HurtBox hurtBox;
            public Vector3 position;
            public float distanceSqr;
            public float dot;
        }

        /// <summary>
        /// This stub never reads viewer. RoR2's search uses the viewer to leave out bodies it
        /// cannot see, such as cloaked ones.
        /// </summary>
        public CharacterBody viewer;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float minAngleFilter;
        public float maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;
        /// <summary>
        /// This stub never reads queryTriggerInteraction, and its sight cast always ignores
        /// triggers. RoR2 passes this field to its line-of-sight cast.
        /// </summary>
        public QueryTriggerInteraction queryTriggerInteraction;
        public SortMode sortMode = SortMode.Distance;
        private List<Candidate> candidates = new List<Candidate>();

        public void RefreshCandidates()
        {
            candidates.Clear();
            Vector3 direction = searchDirection.sqrMagnitude > 0f ? searchDirection.normalized : Vector3.zero;
            float minDot = Mathf.Cos(Mathf.Clamp(maxAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            float maxDot = Mathf.Cos(Mathf.Clamp(minAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            var entities = new HashSet<HealthComponent>();
            foreach (var hurtBox in HurtBox.readOnlyHurtBoxesList)
            {
                if (!hurtBox || !hurtBox.isBullseye || !hurtBox.isActiveAndEnabled || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) continue;
                if (!teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 position = hurtBox.center;
                Vector3 offset = position - searchOrigin;
                float distanceSqr = offset.sqrMagnitude;
                if (distanceSqr < minDistanceFilter * minDistanceFilter || distanceSqr > maxDistanceFilter * maxDistanceFilter) continue;
                float dot = direction != Vector3.zero && distanceSqr > 0f ? Vector3.Dot(direction, offset / Mathf.Sqrt(distanceSqr)) : 1f;
                if (direction != Vector3.zero && (dot < minDot || dot > maxDot + 1e-5f)) continue;
                if (filterByLoS && distanceSqr > 0f && Physics.Raycast(searchOrigin, offset, out RaycastHit hit, Mathf.Sqrt(distanceSqr), LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                if (filterByDistinctEntity && !entities.Add(hurtBox.healthComponent)) continue;
                candidates.Add(new Candidate { hurtBox = hurtBox, position = position, distanceSqr = distanceSqr, dot = dot });
            }
            switch (sortMode)
            {
                case SortMode.Distance: candidates = candidates.OrderBy(c => c.distanceSqr).ToList(); break;
                case SortMode.Angle: candidates = candidates.OrderByDescending(c => c.dot).ToList(); break;
                case SortMode.DistanceAndAngle: candidates = candidates.OrderBy(c => c.distanceSqr * (2f - c.dot)).ToList(); break;
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
            => candidates.RemoveAll(c => c.hurtBox.healthComponent.gameObject == gameObject);

        public void FilterOutEntities(IEnumerable<HealthComponent> entities)
        {
            var set = new HashSet<HealthComponent>(entities);
            candidates.RemoveAll(c => set.Contains(c.hurtBox.healthComponent));
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.hurtBox);

        public void GetResults(List<HurtBox> dest)
        {
            foreach (var c in candidates) dest.Add(c.hurtBox);
        }
    }
}
