// Stand-in for RoR2 (absent here): SkillLocator, a body's four skill slots, its passive and all its GenericSkills.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public partial struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;
        public GenericSkill secondaryBonusStockSkill => secondary;
        public GenericSkill utilityBonusStockSkill => utility;
        public GenericSkill specialBonusStockSkill => special;

        /// <summary>
        /// This stub calls GetComponents on every read, while RoR2 keeps allSkills as an array
        /// filled once.
        /// </summary>
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public GenericSkill GetSkill(int skillSlotIndex)
        {
            GenericSkill[] skills = allSkills;
            return skillSlotIndex >= 0 && skillSlotIndex < skills.Length ? skills[skillSlotIndex] : null;
        }

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent) return SkillSlot.None;
            if (skillComponent == primary) return SkillSlot.Primary;
            if (skillComponent == secondary) return SkillSlot.Secondary;
            if (skillComponent == utility) return SkillSlot.Utility;
            if (skillComponent == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
