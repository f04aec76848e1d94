// Stand-in for RoR2 (absent here): the second expansion's content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class DLC2Content
    {
        public static partial class Items
        {
            public static ItemDef KnockBackHitEnemies = ItemCatalog.StandInVanilla("KnockBackHitEnemies", ItemTier.Tier2);
        }

        public static partial class Buffs
        {
            public static BuffDef HiddenRejectAllDamage = BuffCatalog.StandInVanilla("HiddenRejectAllDamage", false, false, true);
            public static BuffDef KnockUpHitEnemiesJuggleCount = BuffCatalog.StandInVanilla("KnockUpHitEnemiesJuggleCount", true, false, true);
            public static BuffDef lunarruin = BuffCatalog.StandInVanilla("LunarRuin", true, true);
        }
    }
}
