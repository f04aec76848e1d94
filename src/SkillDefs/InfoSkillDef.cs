using EntityStates;
using RoR2;
using RoR2.Skills;

namespace PhainonMod.SkillDefs
{
    /// <summary>
    /// A SkillDef whose skill can never fire: no stock, no execution, no state. OnAssigned allocates no instance data,
    /// OnFixedUpdate does nothing, CanExecute and IsReady are false, OnExecute is empty, and max stock, recharge stock
    /// and recharge interval read zero.
    /// </summary>
    public class InfoSkillDef : SkillDef
    {
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            // no instance data; nothing in this class reads it.
            return null;
        }

        /// <summary>
        /// replaces the base tick, so no recharge runs.
        /// </summary>
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
        }

        public override bool CanExecute(GenericSkill skillSlot) { return false; }

        public override bool IsReady(GenericSkill skillSlot) { return false; }

        public override void OnExecute(GenericSkill skillSlot)
        {
        }

        public override int GetMaxStock(GenericSkill skillSlot) { return 0; }

        public override int GetRechargeStock(GenericSkill skillSlot) { return 0; }

        public override float GetRechargeInterval(GenericSkill skillSlot) { return 0f; }
    }
}
