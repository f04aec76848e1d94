/*
 * Arms a skill only while its tracker reports a target within maxRange. The slot's PhainonTracker
 * is cached in instance data at assignment. IsReady and CanExecute both add that range check to
 * the base gates.
 */
using BepInEx.Configuration;
using PhainonMod.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.SkillDefs
{
    /// <summary>A skill that only arms while a living enemy is inside its tracker's range.</summary>
    public class TargetRangeSkillDef : SkillDef
    {
        public float fallbackMaxRange = 12f;
        internal ConfigEntry<float> maxRangeEntry;

        /// <summary>
        /// A bound config entry wins, clamped at zero (e.g. -5 reads 0); with none, the field's
        /// value is used, 12 by default.
        /// </summary>
        public float maxRange =>
            maxRangeEntry != null ? Mathf.Max(0f, maxRangeEntry.Value) : fallbackMaxRange;

        // per-slot state: the tracker is looked up once
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return new InstanceData { tracker = skillSlot.GetComponent<PhainonTracker>() };
        }

        protected class InstanceData : BaseSkillInstanceData
        {
            public PhainonTracker tracker;
        }

        /// <summary>
        /// Static, so the warning fires once for all slots in the process, not once per slot.
        /// </summary>
        private static bool missingTrackerLogged;

        internal static PhainonTracker TrackerOf(GenericSkill skillSlot)
        {
            // A null slot, or instance data of another type, gives no tracker and so no target.
            PhainonTracker tracker = skillSlot && skillSlot.skillInstanceData is InstanceData data
                ? data.tracker : null;
            // a slot without a tracker is never ready; warned once
            if (!tracker && !missingTrackerLogged)
            {
                missingTrackerLogged = true;
                Log.Warning("TargetRangeSkillDef: no PhainonTracker on "
                    + (skillSlot ? skillSlot.gameObject.name : "<null slot>") + "; the skill is never ready");
            }
            return tracker;
        }

        public bool HasTargetInRange(GenericSkill skillSlot)
        {
            PhainonTracker tracker = TrackerOf(skillSlot);
            return tracker && tracker.HasTargetWithin(maxRange);
        }

        public override bool CanExecute(GenericSkill skillSlot)
        {
            return HasTargetInRange(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && HasTargetInRange(skillSlot);
        }
    }
}
