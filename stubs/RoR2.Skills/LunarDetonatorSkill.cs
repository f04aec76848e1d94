// Stand-in for RoR2 (absent here): LunarDetonatorSkill (Ruin), a skill whose slot data listens to the body's inventory and whose cooldown grows with each Essence of Heresy.
using System;
using MonoMod.RuntimeDetour;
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
                => Hook.StandInRun(typeof(InstanceData).GetMethod(nameof(OnInventoryChanged)), new Action<InstanceData>(s => s.OnInventoryChangedBody()), this);

            private void OnInventoryChangedBody()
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

        // Each Essence of Heresy held adds the base interval.
        public override float GetRechargeInterval(GenericSkill skillSlot)
            => skillSlot.skillInstanceData is InstanceData data && data.inventory ? data.inventory.GetItemCountEffective(RoR2Content.Items.LunarSpecialReplacement) * baseRechargeInterval : baseRechargeInterval;
    }
}
