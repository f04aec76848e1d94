using PhainonMod.Content;
using PhainonMod.Core;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.SkillDefs
{
    /// <summary>The secondary's Khaslana gate: castable only at full Scourge while Khaslana is active. Stock mirrors the
    /// Scourge count every fixed tick so the secondary HUD always reflects it.</summary>
    public class ScourgeSkillDef : SkillDef
    {
        private static CharacterMaster MasterOf(GenericSkill skillSlot)
        {
            return skillSlot && skillSlot.characterBody ? skillSlot.characterBody.master : null;
        }

        public static bool CanCast(GenericSkill skillSlot)
        {
            CharacterMaster master = MasterOf(skillSlot);
            // both full Scourge (4) and an active Khaslana form are needed.
            return master
                && PhainonMasterState.GetScourge(master) >= PhainonMasterState.StardeathCost
                && PhainonContent.IsKhaslanaActive(master);
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            // stock is clamped to 0..maxStock. With maxStock 4, a Scourge of 6 shows as 4.
            int scourge = Mathf.Clamp(PhainonMasterState.GetScourge(MasterOf(skillSlot)), 0, skillSlot.maxStock);
            if (skillSlot.stock != scourge)
                skillSlot.stock = scourge;
        }

        /// <summary>
        /// base CanExecute also needs stock, which this tick keeps equal to Scourge.
        /// </summary>
        public override bool CanExecute(GenericSkill skillSlot) { return base.CanExecute(skillSlot) && CanCast(skillSlot); }

        public override bool IsReady(GenericSkill skillSlot) { return base.IsReady(skillSlot) && CanCast(skillSlot); }
    }
}
