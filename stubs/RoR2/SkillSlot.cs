// Stand-in for RoR2 (absent here): SkillSlot, which of a body's four skill slots.
namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }
}
