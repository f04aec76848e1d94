// Stand-in for RoR2 (absent here): ISkillState, a state started by a skill slot.
using RoR2;

namespace EntityStates
{
    public partial interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }
}
