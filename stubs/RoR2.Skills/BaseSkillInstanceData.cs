// Stand-in for RoR2 (absent here): BaseSkillInstanceData, the per-slot data a SkillDef keeps on the GenericSkill it is assigned to.
namespace RoR2.Skills
{
    public partial class BaseSkillInstanceData
    {
    }
}
