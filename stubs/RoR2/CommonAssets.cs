// Stand-in for RoR2 (absent here): CommonAssets, the game's shared assets: the skill that Essence of Heresy puts on the special (Ruin).
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public static partial class CommonAssets
    {
        public static SkillDef lunarSpecialReplacementSkillDef = StandInRuin();

        private static SkillDef StandInRuin()
        {
            var ruin = ScriptableObject.CreateInstance<LunarDetonatorSkill>();
            ruin.skillName = "LunarDetonator";
            ruin.baseRechargeInterval = 8f;
            return ruin;
        }
    }
}
