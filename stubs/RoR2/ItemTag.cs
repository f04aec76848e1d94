// Stand-in for RoR2 (absent here): item tags.
namespace RoR2
{
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, BrotherBlacklist, CannotCopy, CannotSteal, CannotDuplicate, WorldUnique, Scrap, OnStageBeginEffect, HalcyoniteShrine, Count }
}
