using EntityStates;
using PhainonMod.Components;
using PhainonMod.SkillStates.Base;
using UnityEngine;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// The fork behind a held Special: a quick press casts Beginning of the End, a hold
    /// past HoldThreshold asks for Transformation. Time alone decides.
    ///
    /// If neither is possible any more (no charge on a tap, Transformation no longer
    /// allowed on a hold) the fork answers nothing.
    /// </summary>
    public class SpecialHoldCheck : PhainonSkillState
    {
        /// <summary>Seconds of hold that switches the answer from the Beginning to Transformation.</summary>
        public const float HoldThreshold = 0.3f;

        /// <summary>Seconds held so far.</summary>
        internal float HeldSeconds => age;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }
            // Release is checked before the threshold, so letting go on the same step the
            // threshold is reached still counts as a tap.
            if (!IsKeyDownAuthority())
            {
                if (SkillDefs.BeginningOfTheEndSkillDef.HasCharge(activatorSkillSlot))
                {
                    // Counts against the ready charge straight away.
                    activatorSkillSlot.DeductStock(1);
                    Log.Info($"Special: tap ({fixedAge:0.##} s) -> Beginning of the End");
                    outer.SetNextState(new BeginningOfTheEnd { activatorSkillSlot = activatorSkillSlot });
                }
                else
                {
                    Log.Info($"Special: tap ({fixedAge:0.##} s), Beginning of the End recharging -> nothing");
                    PhainonBodyBehaviour behaviour = GetComponent<PhainonBodyBehaviour>();
                    if (behaviour)
                    {
                        // Reported to the body behaviour so a tap with no charge is on record.
                        behaviour.MarkEmptyTap();
                    }
                    outer.SetNextStateToMain();
                }
                return;
            }
            // Below the threshold with the key still down, the state simply waits another step.
            if (fixedAge >= HoldThreshold)
            {
                if (SkillDefs.BeginningOfTheEndSkillDef.CanTransform(activatorSkillSlot))
                {
                    Log.Info($"Special: hold {HoldThreshold:0.##} s -> Transformation");
                    outer.SetNextState(new TransformIntoKhaslana { activatorSkillSlot = activatorSkillSlot });
                }
                else
                {
                    Log.Info("Special: hold, but Transformation is no longer possible -> nothing");
                    outer.SetNextStateToMain();
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
