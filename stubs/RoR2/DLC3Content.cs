// Stand-in for RoR2 (absent here): the third expansion's content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class DLC3Content
    {
        public static partial class Items
        {
            public static ItemDef BonusHealthBoost = ItemCatalog.StandInVanilla("BonusHealthBoost", ItemTier.NoTier, true);
            public static ItemDef DroneUpgradeHidden = ItemCatalog.StandInVanilla("DroneUpgradeHidden", ItemTier.NoTier, true);
            public static ItemDef MasterBattery = ItemCatalog.StandInVanilla("MasterBattery", ItemTier.Boss);
            public static ItemDef MasterCore = ItemCatalog.StandInVanilla("MasterCore", ItemTier.Boss);
            public static ItemDef PowerCube = ItemCatalog.StandInVanilla("PowerCube", ItemTier.Boss);
            public static ItemDef PowerPyramid = ItemCatalog.StandInVanilla("PowerPyramid", ItemTier.Boss);
            public static ItemDef TransferDebuffOnHit = ItemCatalog.StandInVanilla("TransferDebuffOnHit", ItemTier.Tier2);
        }

        public static partial class Buffs
        {
            public static BuffDef TransferDebuffOnHit = BuffCatalog.StandInVanilla("TransferDebuffOnHit");
        }
    }
}
