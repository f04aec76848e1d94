using PhainonMod.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.SkillDefs
{
    /// <summary>A SkillDef that is not ready while the body's Khaslana brace is pressed.</summary>
    public class BraceBlockedSkillDef : SkillDef
    {
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            // the brace may still be null here; BraceOf retries later.
            return new InstanceData { brace = skillSlot ? KhaslanaBrace.Find(skillSlot.characterBody) : null };
        }

        // OnAssigned can fire before the body exists; the replacement-skill paths resolve the brace on demand.
        private static KhaslanaBrace BraceOf(GenericSkill skillSlot)
        {
            if (!skillSlot)
                return null;
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                // once found, it is cached. While it is missing, every call looks it up again.
                if (!data.brace)
                    data.brace = KhaslanaBrace.Find(skillSlot.characterBody);
                return data.brace;
            }
            // slots without this instance data look up on every call.
            return KhaslanaBrace.Find(skillSlot.characterBody);
        }

        public static bool Braced(GenericSkill skillSlot)
        {
            KhaslanaBrace brace = BraceOf(skillSlot);
            return brace && brace.Pressed;
        }

        /// <summary>
        /// a pressed brace keeps the skill not ready even with stock.
        /// </summary>
        public override bool IsReady(GenericSkill skillSlot) { return base.IsReady(skillSlot) && !Braced(skillSlot); }

        protected class InstanceData : BaseSkillInstanceData
        {
            public KhaslanaBrace brace;
        }
    }
}
