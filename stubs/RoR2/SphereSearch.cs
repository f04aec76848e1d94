// Stand-in for RoR2 (absent here): SphereSearch, finds the hurt boxes whose colliders reach into a sphere, with team and distinct-entity filters.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        private readonly List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates.Clear();
            foreach (var hurtBox in HurtBox.readOnlyHurtBoxesList)
            {
                if (!hurtBox || !hurtBox.isActiveAndEnabled) continue;
                // A zero mask keeps every layer in this stub, and queryTriggerInteraction is
                // ignored; the Physics.OverlapSphere search in RoR2 finds nothing with mask 0.
                if (mask.value != 0 && (mask.value & (1 << hurtBox.gameObject.layer)) == 0) continue;
                var collider = hurtBox.collider;
                Vector3 point = collider ? collider.ClosestPoint(origin) : hurtBox.transform.position;
                if ((point - origin).sqrMagnitude <= radius * radius) candidates.Add(hurtBox);
            }
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(h => !h.healthComponent || !seen.Add(h.healthComponent));
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates);
    }
}
