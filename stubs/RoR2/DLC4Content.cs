// Stand-in for RoR2 (absent here): the fourth expansion's content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class DLC4Content
    {
        public static partial class Items
        {
            public static ItemDef BarrierEnemiesOnKill = ItemCatalog.StandInVanilla("BarrierEnemiesOnKill", ItemTier.Tier1);
        }

        public static partial class Buffs
        {
            public static BuffDef Retribution = BuffCatalog.StandInVanilla("Retribution", true);
            public static BuffDef TearGasBerserk = BuffCatalog.StandInVanilla("TearGasBerserk");
        }

        public static partial class KeyItems
        {
            public static KeyItemDef CursedBook = KeyItemCatalog.StandInVanilla("CursedBook");
        }
    }
}
