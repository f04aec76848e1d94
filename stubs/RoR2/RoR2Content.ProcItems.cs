// Stand-in for RoR2 (absent here): more of the base game's and first expansion's proc items, by name and tier, so the item-to-damage conversion has game items to convert.
namespace RoR2
{
    public static partial class RoR2Content
    {
        public static partial class Items
        {
            /// <summary>
            /// Each field here is set by the class's static initializer through
            /// ItemCatalog.StandInVanilla, with the tier written beside it, no later than the first
            /// use of these fields. In RoR2 these fields are filled only when the game's content
            /// pack loads, from its own item assets.
            /// </summary>
            public static ItemDef Firework = ItemCatalog.StandInVanilla("Firework", ItemTier.Tier1);
            public static ItemDef BleedOnHit = ItemCatalog.StandInVanilla("BleedOnHit", ItemTier.Tier1);
            public static ItemDef StickyBomb = ItemCatalog.StandInVanilla("StickyBomb", ItemTier.Tier1);
            public static ItemDef Tooth = ItemCatalog.StandInVanilla("Tooth", ItemTier.Tier1);
            public static ItemDef BarrierOnKill = ItemCatalog.StandInVanilla("BarrierOnKill", ItemTier.Tier1);
            public static ItemDef IgniteOnKill = ItemCatalog.StandInVanilla("IgniteOnKill", ItemTier.Tier1);
            public static ItemDef StunChanceOnHit = ItemCatalog.StandInVanilla("StunChanceOnHit", ItemTier.Tier1);
            public static ItemDef Squid = ItemCatalog.StandInVanilla("Squid", ItemTier.Tier2);
            public static ItemDef Seed = ItemCatalog.StandInVanilla("Seed", ItemTier.Tier2);
            public static ItemDef SlowOnHit = ItemCatalog.StandInVanilla("SlowOnHit", ItemTier.Tier2);
            public static ItemDef Missile = ItemCatalog.StandInVanilla("Missile", ItemTier.Tier2);
            public static ItemDef ChainLightning = ItemCatalog.StandInVanilla("ChainLightning", ItemTier.Tier2);
            public static ItemDef IceRing = ItemCatalog.StandInVanilla("IceRing", ItemTier.Tier2);
            public static ItemDef FireRing = ItemCatalog.StandInVanilla("FireRing", ItemTier.Tier2);
            public static ItemDef DeathMark = ItemCatalog.StandInVanilla("DeathMark", ItemTier.Tier2);
            public static ItemDef HealOnCrit = ItemCatalog.StandInVanilla("HealOnCrit", ItemTier.Tier2);
            public static ItemDef AttackSpeedOnCrit = ItemCatalog.StandInVanilla("AttackSpeedOnCrit", ItemTier.Tier2);
            public static ItemDef ExplodeOnDeath = ItemCatalog.StandInVanilla("ExplodeOnDeath", ItemTier.Tier2);
            public static ItemDef Infusion = ItemCatalog.StandInVanilla("Infusion", ItemTier.Tier2);
            public static ItemDef Bandolier = ItemCatalog.StandInVanilla("Bandolier", ItemTier.Tier2);
            public static ItemDef BonusGoldPackOnKill = ItemCatalog.StandInVanilla("BonusGoldPackOnKill", ItemTier.Tier2);
            public static ItemDef WarCryOnMultiKill = ItemCatalog.StandInVanilla("WarCryOnMultiKill", ItemTier.Tier2);
            public static ItemDef Thorns = ItemCatalog.StandInVanilla("Thorns", ItemTier.Tier2);
            public static ItemDef BounceNearby = ItemCatalog.StandInVanilla("BounceNearby", ItemTier.Tier3);
            public static ItemDef ArmorReductionOnHit = ItemCatalog.StandInVanilla("ArmorReductionOnHit", ItemTier.Tier3);
            public static ItemDef Dagger = ItemCatalog.StandInVanilla("Dagger", ItemTier.Tier3);
            public static ItemDef Talisman = ItemCatalog.StandInVanilla("Talisman", ItemTier.Tier3);
            public static ItemDef HeadHunter = ItemCatalog.StandInVanilla("HeadHunter", ItemTier.Tier3);
            public static ItemDef KillEliteFrenzy = ItemCatalog.StandInVanilla("KillEliteFrenzy", ItemTier.Tier3);
            public static ItemDef GhostOnKill = ItemCatalog.StandInVanilla("GhostOnKill", ItemTier.Tier3);
            public static ItemDef Plant = ItemCatalog.StandInVanilla("Plant", ItemTier.Tier3);
            public static ItemDef Icicle = ItemCatalog.StandInVanilla("Icicle", ItemTier.Tier3);
            public static ItemDef LaserTurbine = ItemCatalog.StandInVanilla("LaserTurbine", ItemTier.Tier3);
            public static ItemDef ShockNearby = ItemCatalog.StandInVanilla("ShockNearby", ItemTier.Tier3);
            public static ItemDef BleedOnHitAndExplode = ItemCatalog.StandInVanilla("BleedOnHitAndExplode", ItemTier.Boss);
            public static ItemDef FireballsOnHit = ItemCatalog.StandInVanilla("FireballsOnHit", ItemTier.Boss);
            public static ItemDef LightningStrikeOnHit = ItemCatalog.StandInVanilla("LightningStrikeOnHit", ItemTier.Boss);
        }
    }

    public static partial class DLC1Content
    {
        public static partial class Items
        {
            /// <summary>
            /// These expansion fields are also set by static initialization here. In RoR2 they are
            /// filled only when the expansion's content pack loads.
            /// </summary>
            public static ItemDef MoveSpeedOnKill = ItemCatalog.StandInVanilla("MoveSpeedOnKill", ItemTier.Tier2);
            public static ItemDef StrengthenBurn = ItemCatalog.StandInVanilla("StrengthenBurn", ItemTier.Tier2);
            public static ItemDef PrimarySkillShuriken = ItemCatalog.StandInVanilla("PrimarySkillShuriken", ItemTier.Tier2);
            public static ItemDef PermanentDebuffOnHit = ItemCatalog.StandInVanilla("PermanentDebuffOnHit", ItemTier.Tier3);
            public static ItemDef MoreMissile = ItemCatalog.StandInVanilla("MoreMissile", ItemTier.Tier3);
            public static ItemDef MinorConstructOnKill = ItemCatalog.StandInVanilla("MinorConstructOnKill", ItemTier.Boss);
            public static ItemDef BleedOnHitVoid = ItemCatalog.StandInVanilla("BleedOnHitVoid", ItemTier.VoidTier1);
            public static ItemDef CritGlassesVoid = ItemCatalog.StandInVanilla("CritGlassesVoid", ItemTier.VoidTier1);
            public static ItemDef MissileVoid = ItemCatalog.StandInVanilla("MissileVoid", ItemTier.VoidTier2);
            public static ItemDef SlowOnHitVoid = ItemCatalog.StandInVanilla("SlowOnHitVoid", ItemTier.VoidTier2);
            public static ItemDef ChainLightningVoid = ItemCatalog.StandInVanilla("ChainLightningVoid", ItemTier.VoidTier2);
            public static ItemDef ElementalRingVoid = ItemCatalog.StandInVanilla("ElementalRingVoid", ItemTier.VoidTier2);
            public static ItemDef ExplodeOnDeathVoid = ItemCatalog.StandInVanilla("ExplodeOnDeathVoid", ItemTier.VoidTier2);
        }
    }
}
