using EntityStates;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.SkillStates.Phainon;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.SkillDefs
{
    /// <summary>
    /// the special. A plain cast costs one stock. With 12 or more Coreflame on a player body not
    /// yet in Khaslana, it enters SpecialHoldCheck instead and costs no stock.
    /// </summary>
    public class BeginningOfTheEndSkillDef : SkillDef
    {
        private static SerializableEntityStateType holdCheckState =
            new SerializableEntityStateType(typeof(SpecialHoldCheck));

        public static bool CanTransform(GenericSkill skillSlot)
        {
            CharacterBody body = skillSlot ? skillSlot.characterBody : null;
            CharacterMaster master = body ? body.master : null;
            // false for a body with no master or not player-controlled.
            return master && body.isPlayerControlled
                && PhainonMasterState.GetCoreflame(master) >= PhainonMasterState.TransformCost
                && !PhainonContent.IsKhaslanaActive(master);
        }

        /// <summary>The stock gate without the swap: like-for-like beside <see cref="TargetRangeSkillDef.HasTargetInRange"/>, which
        /// the same presentation slot uses for its other half.</summary>
        public static bool HasCharge(GenericSkill skillSlot)
        {
            return skillSlot && skillSlot.stock >= 1;
        }

        /// <summary>
        /// readiness shows stock only, so the HUD doesn't light up just because the transform is
        /// open.
        /// </summary>
        public override bool IsReady(GenericSkill skillSlot) { return HasCharge(skillSlot); }

        public override bool CanExecute(GenericSkill skillSlot)
        {
            // a pending state, or this machine's own windup, refuses the press.
            if (HasCharge(skillSlot) || CanTransform(skillSlot))
                if (skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState()
                    && !InOwnWindup(skillSlot.stateMachine))
                    return skillSlot.stateMachine.CanInterruptState(interruptPriority);
            return false;
        }

        /// <summary>The hold check, or the trigger not yet cast: both are this machine's own turn, so a new press is
        /// refused while either runs.</summary>
        private static bool InOwnWindup(EntityStateMachine machine)
        {
            return machine.state is SpecialHoldCheck
                || (machine.state as BeginningOfTheEnd) is { } trigger && !trigger.HasCast;
        }

        public override ref SerializableEntityStateType GetActivationState(GenericSkill skillSlot)
        {
            return ref CanTransform(skillSlot) ? ref holdCheckState : ref activationState;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            // the transform path through SpecialHoldCheck costs no stock; a plain cast pays one.
            bool castBill = !CanTransform(skillSlot);
            base.OnExecute(skillSlot);
            if (castBill)
                skillSlot.DeductStock(1);
        }
    }
}
