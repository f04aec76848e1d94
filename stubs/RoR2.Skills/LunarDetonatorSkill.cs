// Stand-in for RoR2 (absent here): LunarDetonatorSkill (Ruin), a skill whose slot data listens to the body's inventory.
using UnityEngine;

namespace RoR2.Skills
{
    public partial class LunarDetonatorSkill : SkillDef
    {
        public partial class InstanceData : BaseSkillInstanceData
        {
            public GenericSkill skillSlot;
            public Inventory inventory;

            public void OnInventoryChanged()
            {
                if (skillSlot) skillSlot.RecalculateValues();
            }
        }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            CharacterBody body = skillSlot.characterBody;
            InstanceData data = new InstanceData { skillSlot = skillSlot, inventory = body ? body.inventory : null };
            if (data.inventory) data.inventory.onInventoryChanged += data.OnInventoryChanged;
            return data;
        }

        public override void OnUnassigned(GenericSkill skillSlot)
        {
            if (skillSlot.skillInstanceData is InstanceData data && data.inventory)
                data.inventory.onInventoryChanged -= data.OnInventoryChanged;
        }
    }
}
