// Stand-in for RoR2 (absent here): item display rule kinds.
namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }
}
