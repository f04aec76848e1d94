// Stand-in for RoR2 (absent here): InterruptPriority, the order in which states may cut each other off.
namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }
}
