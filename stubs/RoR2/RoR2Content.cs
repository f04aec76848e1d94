// Stand-in for RoR2 (absent here): the base game's content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class RoR2Content
    {
        public static partial class Items
        {
            /// <summary>
            /// These are set by static initialization through ItemCatalog.StandInVanilla. RoR2
            /// fills them when its content pack loads.
            /// </summary>
            public static ItemDef ArtifactKey = ItemCatalog.StandInVanilla("ArtifactKey", ItemTier.Boss);
            public static ItemDef Behemoth = ItemCatalog.StandInVanilla("Behemoth", ItemTier.Tier3);
            public static ItemDef Clover = ItemCatalog.StandInVanilla("Clover", ItemTier.Tier3);
            public static ItemDef HealthDecay = ItemCatalog.StandInVanilla("HealthDecay", ItemTier.NoTier, true);
            public static ItemDef TonicAffliction = ItemCatalog.StandInVanilla("TonicAffliction", ItemTier.NoTier);
            public static ItemDef Syringe = ItemCatalog.StandInVanilla("Syringe", ItemTier.Tier1);
            public static ItemDef Hoof = ItemCatalog.StandInVanilla("Hoof", ItemTier.Tier1);
            public static ItemDef BoostHp = ItemCatalog.StandInVanilla("BoostHp", ItemTier.NoTier, true);
            public static ItemDef BoostDamage = ItemCatalog.StandInVanilla("BoostDamage", ItemTier.NoTier, true);
            public static ItemDef Ghost = ItemCatalog.StandInVanilla("Ghost", ItemTier.NoTier, true);
            public static ItemDef AdaptiveArmor = ItemCatalog.StandInVanilla("AdaptiveArmor", ItemTier.NoTier, true);
            public static ItemDef ArmorPlate = ItemCatalog.StandInVanilla("ArmorPlate", ItemTier.Tier1);
            public static ItemDef BarrierOnOverHeal = ItemCatalog.StandInVanilla("BarrierOnOverHeal", ItemTier.Tier2);
            public static ItemDef IncreaseHealing = ItemCatalog.StandInVanilla("IncreaseHealing", ItemTier.Tier3);
            public static ItemDef InvadingDoppelganger = ItemCatalog.StandInVanilla("InvadingDoppelganger", ItemTier.NoTier, true);
            public static ItemDef LunarDagger = ItemCatalog.StandInVanilla("LunarDagger", ItemTier.Lunar);
            public static ItemDef LunarSpecialReplacement = ItemCatalog.StandInVanilla("LunarSpecialReplacement", ItemTier.Lunar);
        }

        public static partial class Buffs
        {
            /// <summary>
            /// Buff defs are also made at static initialization through BuffCatalog.StandInVanilla,
            /// not by the game's content pack loading.
            /// </summary>
            public static BuffDef BeetleJuice = BuffCatalog.StandInVanilla("BeetleJuice", true, true);
            public static BuffDef Cripple = BuffCatalog.StandInVanilla("Cripple", false, true);
            public static BuffDef DeathMark = BuffCatalog.StandInVanilla("DeathMark", false, true);
            public static BuffDef HiddenInvincibility = BuffCatalog.StandInVanilla("HiddenInvincibility", false, false, true);
            public static BuffDef Immune = BuffCatalog.StandInVanilla("Immune");
            public static BuffDef PermanentCurse = BuffCatalog.StandInVanilla("PermanentCurse", true, true);
            public static BuffDef Pulverized = BuffCatalog.StandInVanilla("Pulverized", false, true);
            public static BuffDef TonicBuff = BuffCatalog.StandInVanilla("TonicBuff");
            public static BuffDef Weak = BuffCatalog.StandInVanilla("Weak", false, true);
            public static BuffDef Slow50 = BuffCatalog.StandInVanilla("Slow50", false, true);
            public static BuffDef Cloak = BuffCatalog.StandInVanilla("Cloak");
        }

        public static partial class BodyPrefabs
        {
            /// <summary>
            /// Bodies here come from StandInPrefabs.BodyPrefab by name, not from the game's loaded
            /// body prefab assets.
            /// </summary>
            public static CharacterBody ArtifactShellBody = StandInPrefabs.BodyPrefab("ArtifactShellBody");
            public static CharacterBody ShopkeeperBody = StandInPrefabs.BodyPrefab("ShopkeeperBody");
            public static CharacterBody MercBody = StandInPrefabs.BodyPrefab("MercBody");
        }
    }
}
