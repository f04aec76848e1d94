// Stand-in for RoR2 (absent here): the first expansion's content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class DLC1Content
    {
        public static partial class Items
        {
            /// <summary>
            /// This stub marks the item Tier2, but in the game it is a Tier3 item.
            /// </summary>
            public static ItemDef DroneWeapons = ItemCatalog.StandInVanilla("DroneWeapons", ItemTier.Tier2);
            public static ItemDef EquipmentMagazineVoid = ItemCatalog.StandInVanilla("EquipmentMagazineVoid", ItemTier.VoidTier2);
            public static ItemDef GummyCloneIdentifier = ItemCatalog.StandInVanilla("GummyCloneIdentifier", ItemTier.NoTier, true);
            public static ItemDef HalfAttackSpeedHalfCooldowns = ItemCatalog.StandInVanilla("HalfAttackSpeedHalfCooldowns", ItemTier.Lunar);
        }

        public static partial class Buffs
        {
            public static BuffDef Blinded = BuffCatalog.StandInVanilla("Blinded", false, true);
            public static BuffDef PermanentDebuff = BuffCatalog.StandInVanilla("PermanentDebuff", true, true);
        }

        public static partial class BodyPrefabs
        {
            public static CharacterBody AffixEarthHealerBody = StandInPrefabs.BodyPrefab("AffixEarthHealerBody");
        }
    }
}
