// Stand-in for RoR2 (absent here): BaseSkillState, a state started by a skill slot that can read its button.
using RoR2;

namespace EntityStates
{
    public partial class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        public bool IsKeyDownAuthority()
        {
            SkillLocator locator = skillLocator;
            InputBankTest bank = inputBank;
            if (!locator || !bank || !activatorSkillSlot) return false;
            switch (locator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return bank.skill1.down;
                case SkillSlot.Secondary: return bank.skill2.down;
                case SkillSlot.Utility: return bank.skill3.down;
                case SkillSlot.Special: return bank.skill4.down;
                default: return false;
            }
        }

        public DamageSource GetSkillDamageSource()
        {
            SkillLocator locator = skillLocator;
            switch (locator && activatorSkillSlot ? locator.FindSkillSlot(activatorSkillSlot) : SkillSlot.None)
            {
                case SkillSlot.Primary: return DamageSource.Primary;
                case SkillSlot.Secondary: return DamageSource.Secondary;
                case SkillSlot.Utility: return DamageSource.Utility;
                case SkillSlot.Special: return DamageSource.Special;
                default: return DamageSource.NoneSpecified;
            }
        }
    }
}
