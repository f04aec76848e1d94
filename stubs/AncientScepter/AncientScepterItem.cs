// Stand-in for AncientScepter (absent here): the Scepter item and its registry of skill upgrades per body.
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
    public partial class AncientScepterItem
    {
        public static AncientScepterItem instance = new AncientScepterItem();

        public readonly List<(SkillDef replacer, string bodyName, SkillDef target)> StandInScepterSkills = new List<(SkillDef, string, SkillDef)>();

        private ItemDef itemDef;
        public ItemDef ItemDef
        {
            get
            {
                if (!itemDef)
                {
                    itemDef = ScriptableObject.CreateInstance<ItemDef>();
                    itemDef.name = "ITEM_ANCIENT_SCEPTER";
                    itemDef.tier = ItemTier.Tier3;
                }
                return itemDef;
            }
        }

        // One upgrade per body and replaced skill: a second one for the same pair is refused.
        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillDef targetDef)
        {
            if (!replacingDef || !targetDef || string.IsNullOrEmpty(targetBodyName)) return false;
            foreach (var entry in StandInScepterSkills)
                if (entry.bodyName == targetBodyName && entry.target == targetDef) return false;
            StandInScepterSkills.Add((replacingDef, targetBodyName, targetDef));
            return true;
        }
    }
}
