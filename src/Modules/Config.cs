using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using PhainonMod.Hooks;
using RoR2;
using UnityEngine;

namespace PhainonMod.Modules
{
    internal static class Config
    {
        // The default model scale (model-only): 1 = HSR size (1.856 m). 1.15 compensates for his slimmer build.
        internal const float DefaultModelScale = 1.15f;

        // The bundle model is the default when the bundle has it; off (or no bundle model) gives the Mercenary placeholder.
        // Read at startup.
        internal static ConfigEntry<bool> useBundleModel;

        // The bundle model's display scale. Model-only: hitboxes and the body's collision capsule do not scale; the hurtbox
        // does. Read at startup.
        internal static ConfigEntry<float> modelScale;

        // Off (default): no item displays on his model. On: picked-up items and equipment are shown in both forms, the
        // Mercenary's display rules placed on anchors that follow the bundle model's bones. Read at startup; bundle model only.
        internal static ConfigEntry<bool> itemDisplays;

        // Use the mod's own recoloured copies of the vanilla effects and the added effects. Off: the raw vanilla effects,
        // no new effects. Read at startup.
        internal static ConfigEntry<bool> useRecolouredEffects;
        internal static ConfigEntry<bool> glowOutline;
        internal static ConfigEntry<float> stardeathWhiteout;
        internal static ConfigEntry<float> swordSheatheDelay;

        // Cinematic camera.
        internal static ConfigEntry<bool> cinematicCamera;
        internal static ConfigEntry<bool> cinematicHidesHud;
        // Walls between a cinematic camera and its target are cut away, instead of the camera closing in on him.
        internal static ConfigEntry<bool> cinematicSeesThroughWalls;
        internal static ConfigEntry<bool> cinematicEffects;

        // Khaslana's coat tails and wings trail behind and swing while he moves: flight, dashes and skills. Cosmetic and
        // purely local. Read at startup.
        internal static ConfigEntry<bool> khaslanaClothPhysics;

        // Phainon's coat, ribbons, cloak and hair trail and lift while he is in the air, and settle when he lands. On the
        // ground and during his skills they keep the animation's own motion. Read at startup.
        internal static ConfigEntry<bool> phainonAirClothPhysics;

        // Phainon's stage entrance: on every stage start he floats down glowing (HSR Idle_Show_02) instead of the drop pod /
        // teleport-in. Off: the vanilla arrival. Read at each stage start.
        internal static ConfigEntry<bool> stageEntrance;
        internal static ConfigEntry<float> stageEntranceHeight;

        // Khaslana's ambient loop while the form lasts. Needs PhainonBank.bnk. Read each time the form starts.
        internal static ConfigEntry<bool> khaslanaAmbience;
        // Volume of both forms' voice lines, 0-100; 0 turns them off.
        internal static ConfigEntry<float> voiceVolume;

        // Coreflame, Scourge and Eidolons around the special skill icon. Off: the counters show as buff icons.
        internal static ConfigEntry<bool> enableGauge;
        internal static ConfigEntry<bool> showCounterBuffs;

        // Size of the gauge around the special skill icon.
        internal static ConfigEntry<float> gaugeScale;

        // Spread out the skill icons so the gauge doesn't cover them.
        internal static ConfigEntry<bool> spaceSkillRow;

        // As Khaslana, the health bar becomes his HSR card, with his portrait, form timer and HP.
        internal static ConfigEntry<bool> khaslanaHealthCard;

        // The HUD hides while the transformation plays.
        internal static ConfigEntry<bool> hideHudDuringTransform;

        // Tapping the special at 12+ Coreflame shows a "Hold" reminder: Transformation needs the special held.
        internal static ConfigEntry<bool> holdHint;

        // The scoreboard shows a breakdown of Phainon's item and attack speed damage bonuses.
        internal static ConfigEntry<bool> conversionTable;


        internal static ConfigEntry<bool> ignoreAllyDebuffs;
        internal static ConfigEntry<float> soulscorchBraceMaxHold;

        // When Phainon is picked in the character select, his display plays HSR's Ani_Skill01_Ready once and holds its
        // last frame as his lobby pose, optionally with its sound. Bundle model only. Read each time Phainon is picked.
        internal static ConfigEntry<bool> lobbyIntro;
        internal static ConfigEntry<bool> lobbyIntroSound;

        // During the lobby intro, the display is turned so he keeps facing the camera (HSR's ready stance is side-on); off:
        // the stance as HSR plays it. Read each time Phainon is picked.
        internal static ConfigEntry<bool> lobbyFaceCamera;

        // Lock-on range (metres) and half-angle (degrees) of each form. Read at every target search.
        internal static ConfigEntry<float> phainonLockRange;
        internal static ConfigEntry<float> phainonLockAngle;
        internal static ConfigEntry<float> khaslanaLockRange;
        internal static ConfigEntry<float> khaslanaLockAngle;

        // Let There Be Light is only usable while the locked target is within this many metres. Read live.
        internal static ConfigEntry<float> letThereBeLightMaxRange;

        // Skill tunables.
        internal static ConfigEntry<float> letThereBeLightCooldown;
        internal static ConfigEntry<float> strideCooldown;
        internal static ConfigEntry<float> strideDistance;

        // Stride to Deliverance: the dash's duration in seconds; the Dash animation plays faster or slower to fit.
        // Read at each cast.
        internal static ConfigEntry<float> strideDuration;
        internal static ConfigEntry<float> beginningOfTheEndCooldown;
        internal static ConfigEntry<float> beginningOfTheEndRadius;
        internal static ConfigEntry<float> beginningOfTheEndExecuteMaxHealth;
        internal static ConfigEntry<float> beginningOfTheEndScepterExecuteMaxHealth;
        internal static ConfigEntry<float> beginningOfTheEndFallbackHeight;
        internal static ConfigEntry<float> castArmor;
        internal static ConfigEntry<float> soulscorchCooldown;
        internal static ConfigEntry<float> flaresCooldown;
        internal static ConfigEntry<float> bloodthornDashRange;

        // Bloodthorn Ferry: the fallback dash's distance, used when no enemy is locked.
        internal static ConfigEntry<float> bloodthornFallbackDash;

        // Bloodthorn Ferry: the radius of the blast the double slash's second cut sets off from Khaslana's blade.
        // 0 = no blast. Read each cast.
        internal static ConfigEntry<float> bloodthornBlastRadius;

        // Soulscorch Edict's line: its length (from Khaslana) and its full width. Read each cast.
        internal static ConfigEntry<float> soulscorchLength;
        internal static ConfigEntry<float> soulscorchWidth;

        // Calamity: Soulscorch Edict as it worked before 1.2 (no counter; press or hold M2 to slam).
        internal static ConfigEntry<bool> legacySoulscorch;
        // The counter: M2 held past the arm delay arms it (the slow starts and the damage cut comes on), and every enemy
        // within the field radius around Khaslana is taunted. A release before the arm delay is a tap: the slam fires at once.
        internal static ConfigEntry<float> soulscorchBraceArmDelay;
        internal static ConfigEntry<float> soulscorchBraceDamageReduction;
        internal static ConfigEntry<float> soulscorchBraceMoveSpeed;
        internal static ConfigEntry<float> soulscorchBraceFieldRadius;
        // While the counter is armed Khaslana gets an extra hitbox this many times his body's radius, with no height
        // limit. Host and clients must have the same value.
        internal static ConfigEntry<float> soulscorchBraceHitboxScale;
        // Boosts on the taunted enemies. Each peer computes them from its own config: host and clients must match.
        internal static ConfigEntry<float> soulscorchTauntAttackSpeed;
        internal static ConfigEntry<float> soulscorchTauntMoveSpeed;
        // Speed multiplier on enemy projectiles fired by a taunted enemy; 1 = off. Host and clients must match.
        internal static ConfigEntry<float> soulscorchTauntProjectileSpeed;
        internal static ConfigEntry<float> flaresBehindDistance;
        internal static ConfigEntry<float> flaresFallbackDistance;
        internal static ConfigEntry<bool> flaresTurnCamera;
        // Flares of the Burning Sun: the dash's average speed in metres per second; the dash always lasts 0.1 to 0.2 s.
        // Read each cast.
        internal static ConfigEntry<float> flaresDashSpeed;
        internal static ConfigEntry<float> stardeathMiniInterval;
        internal static ConfigEntry<float> stardeathMiniImpactDelay;

        // Coreflame per action.
        internal static ConfigEntry<int> letThereBeLightCoreflame;
        internal static ConfigEntry<int> formEndCoreflame;

        // Extra Coreflame sources: item pickups, and taking damage with a cooldown; Hurt Gain 0 turns that source off.
        // Read at each pickup/hit.
        internal static ConfigEntry<int> itemPickupCoreflame;
        internal static ConfigEntry<int> hurtCoreflame;
        internal static ConfigEntry<float> hurtCoreflameCooldown;

        // Khaslana's transformation.
        internal static ConfigEntry<float> khaslanaBaseDuration;
        internal static ConfigEntry<float> khaslanaDurationPerEidolon;
        internal static ConfigEntry<bool> khaslanaIdlePause;
        internal static ConfigEntry<float> khaslanaHealthBonus;
        internal static ConfigEntry<float> khaslanaHealthBonusAtZeroEidolon;
        internal static ConfigEntry<float> khaslanaDamageBonus;
        internal static ConfigEntry<float> khaslanaDamageBonusAtZeroEidolon;
        internal static ConfigEntry<float> khaslanaArmorBonus;
        internal static ConfigEntry<float> khaslanaMoveSpeedBonus;
        internal static ConfigEntry<float> khaslanaHealPerCast;
        // Khaslana's level-1 max health in place of Phainon's [Stats] Base Health. Read live (every stat recalculation).
        internal static ConfigEntry<float> khaslanaBaseHealth;
        // No new minions while Khaslana. Read live.
        internal static ConfigEntry<bool> khaslanaBlockSummons;
        // On transforming, his minions are stored instead of killed and come back next to him when the form ends.
        // Read at each transformation.
        internal static ConfigEntry<bool> khaslanaStoreMinions;
        // Health gate: a single hit on Khaslana above this fraction of his max health, after armor, has its excess cut.
        // 0 = off. Read live (every hit, host).
        internal static ConfigEntry<float> khaslanaHealthGateThreshold;

        // How much of a hit's part above the health gate is removed (0.9 = 90%).
        internal static ConfigEntry<float> khaslanaHealthGateExcessReduction;

        // Khaslana's Adaptive Armor at Eidolon 6: each hit builds armor from its size, which then drains. Read live.
        internal static ConfigEntry<bool> khaslanaAdaptiveArmor;
        internal static ConfigEntry<bool> khaslanaAdaptiveArmorBeforeHit;
        internal static ConfigEntry<float> khaslanaAdaptiveArmorPerPercent;
        internal static ConfigEntry<float> khaslanaAdaptiveArmorCap;
        internal static ConfigEntry<float> khaslanaAdaptiveArmorDrain;

        // Fraction of the current armor lost per second above the floor.
        internal static ConfigEntry<float> khaslanaAdaptiveArmorDrainFraction;

        // Above this much armor, the drain and the drain fraction apply; at or below it, the floor drain applies instead.
        // 0 = no floor (vanilla).
        internal static ConfigEntry<float> khaslanaAdaptiveArmorFloor;
        internal static ConfigEntry<float> khaslanaAdaptiveArmorFloorDrain;

        // Crowd control that other mods force onto Khaslana's state machines (Block, Log or Off), and its exceptions.
        internal static ConfigEntry<PhainonMod.Hooks.ForcedStateGuard.Mode> khaslanaForcedStateGuard;
        internal static ConfigEntry<string> khaslanaAllowedForcedStates;

        // Damage multiplier per Eidolon stack, in both forms. 1 = off. Read live.
        internal static ConfigEntry<float> eidolonDamageMultiplier;
        // From 2 Eidolon, Khaslana's hits ignore this much of the enemy's armor damage reduction, in points. 0 = off.
        // Read live (host).
        internal static ConfigEntry<float> khaslanaArmorPen;

        // Skill damage, multiples of his damage stat.
        internal static ConfigEntry<float> slashDamage;
        internal static ConfigEntry<float> letThereBeLightDamage;
        internal static ConfigEntry<float> beginningOfTheEndDamage;
        internal static ConfigEntry<float> bloodthornFirstDamage;
        internal static ConfigEntry<float> bloodthornSecondDamage;
        internal static ConfigEntry<float> bloodthornBlastDamage;
        internal static ConfigEntry<float> soulscorchDamage;
        internal static ConfigEntry<float> soulscorchSharedDamage;
        internal static ConfigEntry<float> soulscorchSharedBonusPerEnemy;

        // Soulscorch's bonus from the damage absorbed while countering: x (1 + Strength x ln(1 + absorbed / Scale)).
        internal static ConfigEntry<float> soulscorchAbsorbStrength;
        internal static ConfigEntry<float> soulscorchAbsorbScale;
        internal static ConfigEntry<float> stardeathMiniDamage;
        internal static ConfigEntry<float> stardeathGiantDamage;
        internal static ConfigEntry<float> stardeathCrowdShare;
        internal static ConfigEntry<float> stardeathTrueDamageFraction;
        internal static ConfigEntry<float> stardeathScepterDamage;
        internal static ConfigEntry<float> finalHitDamage;

        // Khaslana's skill damage at 0 Eidolon, as a fraction reaching 100% at max Eidolon. 1 = no Eidolon scaling.
        // Read each hit.
        internal static ConfigEntry<float> khaslanaSkillDamageAtZeroEidolon;

        // Phainon's base stats. Read at startup.
        internal static ConfigEntry<float> baseHealth;
        internal static ConfigEntry<float> baseRegen;
        internal static ConfigEntry<float> baseDamage;
        internal static ConfigEntry<float> baseArmor;
        internal static ConfigEntry<float> baseMoveSpeed;

        // Damage bonus per stack of a proc item, by tier.
        internal static ConfigEntry<float> procConversionWhite;
        internal static ConfigEntry<float> procConversionGreen;
        internal static ConfigEntry<float> procConversionRed;
        internal static ConfigEntry<float> procConversionBoss;
        internal static ConfigEntry<float> procConversionCursed;
        internal static ConfigEntry<float> procConversionCooked;
        internal static ConfigEntry<float> procConversionGod;

        // Fraction of attack speed bonus that becomes damage (1 = +30% AS gives +30% damage, 0 = nothing).
        internal static ConfigEntry<float> attackSpeedConversion;

        // 57 Leaf Clover: the first stack raises the proc-item damage multiplier (all tiers together, not attack speed)
        // to the power 1 + this.
        internal static ConfigEntry<float> cloverExponent;

        // Added to cloverExponent for each Clover stack after the first.
        internal static ConfigEntry<float> cloverExponentPerStack;

        // The tier rates are multiplied by a scale that moves from the 0-Eidolon value to the max-Eidolon value.
        internal static ConfigEntry<float> procConversionScaleAtZeroEidolon;
        internal static ConfigEntry<float> procConversionScaleAtMaxEidolon;

        // Multiplies the proc-item conversion bonus, on top of the Eidolon scaling. All players should use the same value.
        internal static ConfigEntry<float> itemConversionRate;

        // The old built-in lists, replaced by Extra Converted Items and Never Converted Items.
        internal static ConfigEntry<string> procItemNames;
        internal static ConfigEntry<string> procModdedItemNames;

        // Names converted on top of the built-in list, and names never converted (the second wins). Read once, when the
        // item catalog is ready.
        internal static ConfigEntry<string> extraConvertedItems;
        internal static ConfigEntry<string> neverConvertedItems;

        private const int CurrentConfigVersion = 19;

        internal static BepInEx.Configuration.ConfigFile Shown { get; private set; }

        internal static void ReadConfig(ConfigFile config)
        {
            Shown = config;

            const string defaultItems = "Firework, Squid, BleedOnHit, StickyBomb, Tooth, BarrierOnKill, IgniteOnKill, Seed, SlowOnHit, Missile, ChainLightning, IceRing, FireRing, DeathMark, HealOnCrit, AttackSpeedOnCrit, ExplodeOnDeath, Infusion, Bandolier, BonusGoldPackOnKill, WarCryOnMultiKill, BounceNearby, ArmorReductionOnHit, Dagger, Talisman, HeadHunter, KillEliteFrenzy, GhostOnKill, Plant, Icicle, LaserTurbine, BleedOnHitAndExplode, FireballsOnHit, LightningStrikeOnHit, ShockNearby, Thorns, StunChanceOnHit, MoveSpeedOnKill, StrengthenBurn, PermanentDebuffOnHit, MoreMissile, MinorConstructOnKill, PrimarySkillShuriken, BleedOnHitVoid, CritGlassesVoid, SlowOnHitVoid, MissileVoid, ChainLightningVoid, ElementalRingVoid, ExplodeOnDeathVoid, IncreaseDamageOnMultiKill, IncreasePrimaryDamage, TriggerEnemyDebuffs, MeteorAttackOnHighDamage, StunAndPierce, ItemDropChanceOnKill, KnockBackHitEnemies, SharedSuffering, CritAtLowerElevation, WyrmOnHit, GhostBlades, GoldenGoose, WispOnKill, CausticPheromones, DreamDemon, VileCenser, SanguineChalice";
            const string defaultModdedItems = "Malice, StrangeCan, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea, CLASSICITEMSRETURNS_ITEM_BITTERROOT, CLASSICITEMSRETURNS_ITEM_FIRESHIELD, CLASSICITEMSRETURNS_ITEM_BOXINGGLOVES, CLASSICITEMSRETURNS_ITEM_MORTARTUBE, CLASSICITEMSRETURNS_ITEM_PRISONSHACKLES, CLASSICITEMSRETURNS_ITEM_ROYALMEDALLION, CLASSICITEMSRETURNS_ITEM_SMARTSHOPPER, CLASSICITEMSRETURNS_ITEM_HYPERTHREADER, CLASSICITEMSRETURNS_ITEM_PERMAFROST, CLASSICITEMSRETURNS_ITEM_THALLIUM, SS2U_MoltenCoin, SS2U_Trematode, SS2U_PoisonOnHit, SS2U_DroidHead, SS2U_StirringSoul, SS2U_ErraticGadget, ITEM_BONERS, ITEM_SHELL_PLATING, ITEM_PLANKTON, TARGETING_MATRIX_FAITHFUL_TARGETING_MATRIX_ITEM, NOXIOUS_SLIMES_FAITHFUL_NOXIOUS_SLIME_ITEM, COLLECTORS_VISION_WITH_APPRAISERS_EYE_FAITHFUL_APPRAISERS_EYE_ITEM, ITEM_NAIL_BOMB, ITEM_WITCHES_RING, ITEM_BLOODTHIRSTY_SHIELD, VV_ITEM_CRYOCANISTER_ITEM, VV_ITEM_EXEBLADE_ITEM, VV_ITEM_CORE_ITEM, VV_ITEM_EXT_EXHAUST_ITEM, ITEM_SANDSWEPT_AMBER_KNIFE, ITEM_SANDSWEPT_TEMPORAL_TRANSISTOR, ITEM_SANDSWEPT_SMOULDERING_DOCUMENT, ITEM_SANDSWEPT_SUN_FRAGMENT, ITEM_SANDSWEPT_BLEEDING_WITNESS, ITEM_SANDSWEPT_MILLENIUM, ITEM_SANDSWEPT_PRESERVED_ATOLL, ITEM_SANDSWEPT_SACRIFICIAL_BAND, ITEM_SANDSWEPT_CEREMONIAL_JAR, ITEM_SANDSWEPT_FESTERING_HUNGER, itembarriercrit, itemenigmatickeycard, itemextractor, itembleedcripple, EDIBLEGLUE, MILKCARTON, THUMBTACK, HOLYWATER, SOULRING, ABACUS, BLOODDICE, MAGNIFYINGGLASS, PERMAFROST, PHOTODIODE, BROKENMASK, RUSTEDTROWEL, IRONHEART, BRASSKNUCKLES, GuinsoosRageblade, Heartsteel, KrakenSlayer, MejaisSoulstealer, LiandrysAnguish, EXPEDITION_BIODUDE, EXPEDITION_NITROGEN, ITEM_HEALING_BAND, ITEM_BARRIER_BAND, ITEM_NOVA_BAND, CGMOptionSeed, LITLegacyBECKONINGCAT, LITLegacyBITTERROOT, LITLegacyHITLIST, LITLegacyMEATNUGGET, LITLegacyPRISONSHACKLES, LITLegacyREPULSIONARMOR, LITLegacyTELESCOPICSIGHT, LITLegacyTHALLIUM, LITLegacyWICKEDRING, Apathy, AtgPrototype, DropOfNecrosis, ElderMutagen, ScatteredReflection, SpatteredCollection, TheUnforgivable, MysticsItems_DroneWires, MysticsItems_ElitePotion, MysticsItems_ExplosivePickups, MysticsItems_MarwanAsh1, MysticsItems_MarwanAsh2, MysticsItems_MarwanAsh3, MysticsItems_MysticSword, MysticsItems_SnowRing, MysticsItems_StarBook, MysticsItems_Voltmeter, MysticsItems_VyraelCommandments, DoubleProjectiles, FireEye, FrenzyOnBossKill, GodMode, IgniteOnHit, ImpsEye, MushroomOnKill, NullSeed, OrbitingConstructs, ProjectileKiller, SameEliteDamageBonus, Shieldbreaker, SivsWispOnKill, SmiteOnHit, StickyBombVoid, Tarbine, Tentacle, ThunderAura, VoidEye, ITEM_BRACELET, ITEM_BloodMask, ITEM_DOTPROCS, ITEM_IGNITEONKILLFREEZE, ITEM_IGNITEONKILLGUP, ITEM_IGNITEONKILLHEAL, ITEM_IGNITEONKILLPRESSURE, ITEM_PERMASPIKE, AlteredSoul, DeepVoidSignal, Dreadleech, DrenchedPerforator, EffigyOfRot, HydraTooth, RebelSoul, ShimmeringNautilus, Skullsprout, SplitNucleus, TenebralGland, ViscousPot, VoidWatch, Wellies, Xenobacteria, Arcfire, AwesomePie, Bident, BundleOfTNT, DragonGem, FreezeTome, FreshMeat, GreenHerb, PerfectApple, RedATG, Trident, WispFlask, ITEM_MELTDOWN_BUSTEDVENT, ITEM_MELTDOWN_CHARCOAL, ITEM_MELTDOWN_LEAKYREACTORCOOLANT, ITEM_MELTDOWN_PLUTONIUMROUNDS, ITEM_MELTDOWN_URANIUMFUELRODS, ITEM_MELTDOWN_VOLATILETHORIUMBATTERY, BloodCandiedEye, CarbonatedStorm, PrimitiveClaws, SS2Lost_BaneFlask, SS2Lost_WickedStaff, VV_ITEM_BEES_ITEM, EyeOfTheStorm_Stormbound";

            ConfigFile templateCfg = new ConfigFile(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "PhainonMod.unsaved-defaults.cfg"), false) { SaveOnConfigSet = false };

            useBundleModel = templateCfg.Bind("Phainon", "Use Bundle Model", true, "Use Phainon's own model (mdlPhainonUnion from phainon.bundle) when the bundle has it. Off, or without it, he keeps the Mercenary placeholder model. Read at startup.");

            modelScale = templateCfg.Bind("Phainon", "Model Scale", DefaultModelScale, "Uniform scale of the Phainon model (bundle model only). 1 = HSR size, 1.856 m tall. At 1 he is already as tall as Commando/Huntress (head height); the default 1.15 compensates for his slimmer build. Hitboxes and the body's collision capsule do not change; the hurtbox scales with the model. Read at startup.");

            itemDisplays = templateCfg.Bind("Phainon", "Item Displays", false, "Show picked-up items and equipment on his body, in both forms (bundle model only): the Mercenary's display rules placed on anchors that follow his bones (untuned v1 placement). Off (default): no item displays on his model. Read at startup.");

            useRecolouredEffects = templateCfg.Bind("Effects", "Use Recoloured Effects", true, "Use the mod's recoloured copies of the vanilla effects (gold/white for Phainon, ice/blue for Khaslana) and the M6 additions (sweep, dash, Soulscorch line and impacts, form-end flash, Final Hit nova). Off: the raw vanilla effects as before M6 (no new effects, no shortened meteor warnings). Read at startup.");

            glowOutline = templateCfg.Bind("Effects", "Glow Outline", false, "Gold/ice outline glow during the stage entrance and the transformation. Read each time.");

            stardeathWhiteout = config.Bind("Effects", "Stardeath White-out", 1f, new ConfigDescription("Brightness of the screen flash when Stardeath Verdict's meteor lands. 1 = full white-out, 0 = off.", new AcceptableValueRange<float>(0f, 1f)));

            swordSheatheDelay = config.Bind("Effects", "Sword Sheathe Delay", 2f, new ConfigDescription("Seconds Phainon keeps his sword out after attacking. 0 = put away at once.", new AcceptableValueRange<float>(0f, 10f)));

            // Cinematic camera.
            cinematicCamera = config.Bind("Camera", "Cinematic Camera", true, "The transformation and Final Hit use HSR's camera shots. Off: your camera stays where it is.");
            cinematicHidesHud = templateCfg.Bind("Camera", "Cinematic Hides HUD", true, "Hide the HUD while the cinematic camera runs, as HSR does. Read at the start of each cinematic.");
            cinematicSeesThroughWalls = config.Bind("Camera", "Cinematic Camera Sees Through Walls", true, "Walls between the cinematic camera and Phainon are cut away, instead of the camera being pushed in close.");
            cinematicEffects = config.Bind("Camera", "Cinematic Effects", true, "Screen flashes, speed lines and colour filters during the transformation and Final Hit. Turn off for photosensitivity.");

            ignoreAllyDebuffs = config.Bind("Balance", "Ignore Ally Debuffs", false, "Phainon's hits ignore damage-boosting debuffs from other players (Death Mark, armor reduction, Lunar Ruin and similar), which his damage isn't balanced for. Practically no effect solo. The host's setting applies to everyone.");

            khaslanaClothPhysics = templateCfg.Bind("Effects", "Khaslana Cloth Physics", true, "Khaslana's coat tails and wings trail behind and swing when he moves (flight, dashes, skills). Off: they keep only the animation's own sway. Cosmetic and local: it changes how this game shows every Khaslana. Read at startup.");

            phainonAirClothPhysics = templateCfg.Bind("Effects", "Phainon Air Cloth Physics", true, "Phainon's coat, ribbons, cloak and hair trail and lift while he is in the air (jumps, falls, launches), and settle when he lands. On the ground and during his skills they keep the animation's own motion. Off: they keep only the animation's motion in the air too. Cosmetic and local: it changes how this game shows every Phainon. Read at startup.");

            stageEntrance = templateCfg.Bind("Stage Entrance", "Enabled", true, "On every stage start Phainon floats down glowing (HSR Idle_Show_02) instead of the drop pod / teleport-in; never after a mid-stage revive. Off: the vanilla arrival. Read at each stage start.");

            stageEntranceHeight = templateCfg.Bind("Stage Entrance", "Descent Height", 2f, "Metres above the spawn point he starts floating down from (lowered under a ceiling). 0 = only the clip's own float (0.34 m). Read at each stage start.");

            khaslanaAmbience = templateCfg.Bind("Sound", "Khaslana Ambience", false, "Play Khaslana's ambient loop while the form lasts (needs PhainonBank.bnk). Read each time the form starts.");

            voiceVolume = config.Bind("Sound", "Voice Volume", 100f, new ConfigDescription("Volume of Phainon's and Khaslana's voice lines. 0 = off.", new AcceptableValueRange<float>(0f, 100f)));

            enableGauge = config.Bind("HUD", "Enable Gauge", true, "Show Coreflame, Scourge and Eidolons around the special skill icon. Off: shown as buff icons instead.");

            showCounterBuffs = config.Bind("HUD", "Show Counter Buffs", false, "Also show Phainon's counters as buff icons while the gauge is on.");

            gaugeScale = config.Bind("HUD", "Gauge Scale", 1f, "Size of the gauge around the special skill icon.");

            spaceSkillRow = config.Bind("HUD", "Space Skill Row", true, "Spread out the skill icons so the gauge doesn't cover them. Turn off if another mod rearranges the skill bar.");

            khaslanaHealthCard = config.Bind("HUD", "Khaslana Health Card", true, "As Khaslana, the health bar becomes his HSR card, with his portrait, form timer and HP.");

            hideHudDuringTransform = config.Bind("HUD", "Hide During Transformation", true, "Hide the HUD while the transformation plays.");

            holdHint = config.Bind("HUD", "Hold Hint", true, "At 12+ Coreflame, tapping the special shows a \"Hold\" reminder: Transformation needs the special held.");

            conversionTable = config.Bind("HUD", "Conversion Table", true, "Show a breakdown of Phainon's item and attack speed damage bonuses on the scoreboard (Tab).");

            lobbyIntro = templateCfg.Bind("Lobby", "Play Intro", true, "When Phainon is picked in the character select, his display plays HSR's Ani_Skill01_Ready once (he readies the sword, about 3.3 s) and then holds its last frame as his lobby pose. Off: the idle only. Bundle model only. Read each time he is picked.");

            lobbyIntroSound = templateCfg.Bind("Lobby", "Intro Sound", true, "Play HSR's Skill01_Ready sound with the lobby intro (needs PhainonBank.bnk). Read each time he is picked.");

            lobbyFaceCamera = templateCfg.Bind("Lobby", "Face Camera", false, "During the lobby intro, turn the display so he keeps facing the camera (HSR's ready stance is side-on, ~140 degrees from the idle); the turn is kept while he holds the end pose. Off: the stance as HSR plays it. Read each time he is picked.");

            phainonLockRange = templateCfg.Bind("Lock-on", "Phainon Range", 40f, "Lock-on range in metres (Phainon form). Read at each target search.");

            phainonLockAngle = templateCfg.Bind("Lock-on", "Phainon Angle", 25f, "Lock-on half-angle in degrees (Phainon form). Read at each target search.");

            khaslanaLockRange = templateCfg.Bind("Lock-on", "Khaslana Range", 75f, "Lock-on range in metres (Khaslana form). Read at each target search.");

            khaslanaLockAngle = templateCfg.Bind("Lock-on", "Khaslana Angle", 30f, "Lock-on half-angle in degrees (Khaslana form). Read at each target search.");

            letThereBeLightMaxRange = templateCfg.Bind("Skills", "Let There Be Light Max Range", 30f, "Let There Be Light is only usable while the locked target is within this many metres (foot to foot, or to its skin when that is nearer: massive enemies); the dash never plans more than 1.5 times this. Read live (each readiness check and each cast).");

            letThereBeLightCooldown = templateCfg.Bind("Skills", "Let There Be Light Cooldown", 5f, "Seconds. Read at startup.");

            strideCooldown = templateCfg.Bind("Skills", "Stride to Deliverance Cooldown", 4f, "Seconds. Read at startup.");

            strideDistance = templateCfg.Bind("Skills", "Stride Fallback Distance", 30f, "Stride to Deliverance: metres dashed along the aim at base move speed (the sprint multiplier itself does not count). Scales with move speed: +50% move speed from items or buffs dashes 50% farther. Read each cast.");

            strideDuration = templateCfg.Bind("Skills", "Stride Duration", 0.4f, new ConfigDescription("Stride to Deliverance: seconds the dash takes (invulnerable throughout). The Dash animation plays faster or slower to fit; the distance stays the same. Read each cast.", new AcceptableValueRange<float>(0.1f, 1f)));

            beginningOfTheEndCooldown = templateCfg.Bind("Skills", "Beginning of the End Cooldown", 10f, "Seconds. Read at startup.");

            beginningOfTheEndRadius = templateCfg.Bind("Skills", "Beginning of the End Radius", 50f, "Metres around the blast centre that Beginning of the End reaches (every enemy hurtbox inside the sphere, through walls). The centre is the locked target, fixed when the skill starts. Read each cast.");

            beginningOfTheEndFallbackHeight = templateCfg.Bind("Skills", "Beginning of the End Fallback Height", 15f, new ConfigDescription("Beginning of the End without a locked target: the blast centre is this many metres above Phainon and as many ahead of where he faces (diagonally up). Read each cast.", new AcceptableValueRange<float>(0f, 100f)));

            castArmor = templateCfg.Bind("Skills", "Cast Armor", 80f, new ConfigDescription("Flat armor added for the whole of Let There Be Light and for Beginning of the End's wind-up (until its blast, while it cannot be cancelled). Read live (every stat recalculation). A hidden buff: not in the skill descriptions.", new AcceptableValueRange<float>(0f, 10000f)));

            beginningOfTheEndExecuteMaxHealth = templateCfg.Bind("Skills", "Beginning of the End Execute Max Base Health", 225f, new ConfigDescription("Beginning of the End executes a non-elite, non-boss monster only if its base (level 1) max health is at most this; the level does not count. Bigger monsters take the normal hit. E.g. Lesser Wisp 35, Beetle 80, Imp 140, Mini Mushrum 290, Stone Golem 480. 0 = never execute. Read each cast.", new AcceptableValueRange<float>(0f, 100000f)));

            beginningOfTheEndScepterExecuteMaxHealth = templateCfg.Bind("Skills", "Beginning of the End Scepter Execute Max Base Health", 300f, new ConfigDescription("With the Ancient Scepter (StandaloneAncientScepter installed and held): Beginning of the End executes monsters up to this base max health instead (same rule as 'Beginning of the End Execute Max Base Health'). 0 = never execute. Read each cast.", new AcceptableValueRange<float>(0f, 100000f)));

            soulscorchCooldown = templateCfg.Bind("Skills", "Soulscorch Edict Cooldown", 3f, "Seconds. Read at startup.");

            flaresCooldown = templateCfg.Bind("Skills", "Flares of the Burning Sun Cooldown", 2f, "Seconds. Read at startup.");

            bloodthornDashRange = templateCfg.Bind("Skills", "Bloodthorn Ferry Dash Range", 12f, "Bloodthorn Ferry: the most metres the first half dashes toward the locked target (it stops short of it). Read each cast.");

            bloodthornFallbackDash = templateCfg.Bind("Skills", "Bloodthorn Ferry Fallback Dash", 3f, "Bloodthorn Ferry: metres the first half dashes along the aim when no target is locked. Read each cast.");

            bloodthornBlastRadius = templateCfg.Bind("Skills", "Bloodthorn Ferry Blast Radius", 12f, new ConfigDescription("Bloodthorn Ferry: radius in metres of the blast the double slash's second cut sets off from Khaslana's blade. 0 = no blast. Read each cast.", new AcceptableValueRange<float>(0f, 100f)));

            soulscorchLength = templateCfg.Bind("Skills", "Soulscorch Edict Length", 175f, "Soulscorch Edict: length in metres of the line, from Khaslana toward the locked target (or the aim). Read each cast.");

            soulscorchWidth = templateCfg.Bind("Skills", "Soulscorch Edict Width", 50f, "Soulscorch Edict: width in metres of the line (no height limit: every enemy above or below it is hit too, through walls). Read each cast.");

            // The pre-1.2 behaviour: no counter; press or hold M2 to slam.
            legacySoulscorch = config.Bind("Skills", "Legacy Soulscorch Edict", false, "true: Soulscorch Edict works as it did before 1.2 (no counter; press or hold M2 to slam).");

            // Calamity: Soulscorch Edict's counter.
            soulscorchBraceMaxHold = templateCfg.Bind("Skills", "Soulscorch Brace Max Hold", 5f, new ConfigDescription("Calamity: Soulscorch Edict: the most seconds M2 can be held to counter before the slam starts by itself. Read each cast.", new AcceptableValueRange<float>(0f, 60f)));
            soulscorchBraceArmDelay = templateCfg.Bind("Skills", "Soulscorch Brace Arm Delay", 0.15f, new ConfigDescription("Calamity: Soulscorch Edict: seconds M2 must be held before the counter is armed (the slow starts); a release before it is a tap, which casts the slam at once. Read each cast.", new AcceptableValueRange<float>(0f, 5f)));
            soulscorchBraceDamageReduction = templateCfg.Bind("Skills", "Soulscorch Brace Damage Reduction", 0.8f, new ConfigDescription("Calamity: Soulscorch Edict: fraction of each hit's damage Khaslana does not take while he counters (0.80 = 80% less), after armor and the health gate. Read each hit.", new AcceptableValueRange<float>(0f, 1f)));
            soulscorchBraceMoveSpeed = templateCfg.Bind("Skills", "Soulscorch Brace Move Speed", 0.5f, new ConfigDescription("Calamity: Soulscorch Edict: multiplier on his final movement speed while the counter is armed (0.5 = half speed). Read each time his stats are recalculated.", new AcceptableValueRange<float>(0f, 1f)));
            soulscorchBraceFieldRadius = templateCfg.Bind("Skills", "Soulscorch Brace Field Radius", 175f, new ConfigDescription("Calamity: Soulscorch Edict: while the counter is armed, every enemy within this many metres of Khaslana (horizontal; no height limit) is taunted: it targets him and chases him. Read each scan (host).", new AcceptableValueRange<float>(0f, 1000f)));
            soulscorchBraceHitboxScale = templateCfg.Bind("Skills", "Soulscorch Brace Hitbox Scale", 3f, new ConfigDescription("Calamity: Soulscorch Edict: while the counter is armed Khaslana gets an extra hitbox this many times his body's radius, with no height limit, so enemies below or above him can hit him. Each peer builds its own: host and clients must match. Read each time the counter is armed.", new AcceptableValueRange<float>(1f, 20f)));
            soulscorchTauntAttackSpeed = templateCfg.Bind("Skills", "Soulscorch Taunt Attack Speed", 1f, new ConfigDescription("Calamity: Soulscorch Edict: attack speed a taunted enemy gains (1 = +100%). Each peer computes enemy stats from its own cfg: host and clients must match. Read each time its stats are recalculated.", new AcceptableValueRange<float>(0f, 10f)));
            soulscorchTauntMoveSpeed = templateCfg.Bind("Skills", "Soulscorch Taunt Move Speed", 0.5f, new ConfigDescription("Calamity: Soulscorch Edict: movement speed a taunted enemy gains (0.5 = +50%). Each peer computes enemy stats from its own cfg: host and clients must match. Read each time its stats are recalculated.", new AcceptableValueRange<float>(0f, 10f)));
            soulscorchTauntProjectileSpeed = templateCfg.Bind("Skills", "Soulscorch Taunt Projectile Speed", 2f, new ConfigDescription("Calamity: Soulscorch Edict: speed multiplier on enemy projectiles fired by a taunted enemy, and on enemy projectiles already inside the field when the counter arms (1 = off). Only projectiles with a plain forward speed; missiles, boomerangs, hooks and other self-driven movers keep theirs. Each peer moves its own copy: host and clients must match. Read for each projectile.", new AcceptableValueRange<float>(1f, 10f)));

            flaresBehindDistance = templateCfg.Bind("Skills", "Flares Behind Distance", 3f, "Flares of the Burning Sun: metres behind the locked target he dashes to (closer if a wall is in the way). Read each cast.");

            flaresFallbackDistance = templateCfg.Bind("Skills", "Flares Fallback Distance", 75f, "Flares of the Burning Sun: metres along the aim he dashes when no target is locked (stops short of walls), at Khaslana's own movement speed (his Move Speed Bonus, no items). Scales with movement speed: speed items and buffs lengthen it, slows shorten it; sprinting does not. Read each cast.");
            flaresTurnCamera = templateCfg.Bind("Skills", "Flares Turn Camera", true, "Flares of the Burning Sun: turn the camera toward the target during the dash, so the lock-on keeps it. Read each cast.");

            flaresDashSpeed = templateCfg.Bind("Skills", "Flares Dash Speed", 150f, new ConfigDescription("Flares of the Burning Sun: average speed of the dash in metres per second (it starts fast and slows into the arrival, passing through enemies and terrain). The dash always lasts 0.1 to 0.2 s,so very short dashes go slower and very long ones faster than this. Read each cast.", new AcceptableValueRange<float>(10f, 1000f)));

            stardeathMiniInterval = templateCfg.Bind("Skills", "Stardeath Mini Interval", 0.15f, "Stardeath Verdict: seconds between two of the 16 small meteors at 1x speed. The skill plays at 2x, so the real gap is half this (minimum 0.02). Read each cast; the giant meteor prop's hang time is sized from it at startup.");

            stardeathMiniImpactDelay = templateCfg.Bind("Skills", "Stardeath Mini Impact Delay", 0.5f, "Stardeath Verdict: seconds from a small meteor's warning to its impact and damage at 1x speed (minimum 0). The skill plays at 2x, so the real delay is half this. Read each cast; the warning and falling-meteor effects are sized from it at startup.");

            // Damage values below are multiples of his damage stat, not percentages.
            AcceptableValueRange<float> multiplierRange = new AcceptableValueRange<float>(0f, 1000f);
            slashDamage = BindDamage(templateCfg, "Slash", 2.5f, multiplierRange, "Slash: damage of each swing of the two-swing combo.");
            letThereBeLightDamage = BindDamage(templateCfg, "Let There Be Light", 6.5f, multiplierRange, "Let There Be Light: damage of the sweep after the dash.");
            beginningOfTheEndDamage = BindDamage(templateCfg, "Beginning of the End", 15f, multiplierRange, "Beginning of the End: damage to every enemy in the radius that is not executed (elites, bosses, champions, players, Vengeance/Shrine-of-Death umbras and monsters above the execute's max base health). The execute of the other monsters is fixed.");
            bloodthornFirstDamage = BindDamage(templateCfg, "Bloodthorn Ferry Thrust", 16.67f, multiplierRange, "Creation: Bloodthorn Ferry: damage of the first half (the dashing thrust).");
            bloodthornSecondDamage = BindDamage(templateCfg, "Bloodthorn Ferry Double Slash", 38.89f, multiplierRange, "Creation: Bloodthorn Ferry: damage of the second half (the double slash, one hit per enemy).");
            bloodthornBlastDamage = BindDamage(templateCfg, "Bloodthorn Ferry Blast", 16.67f, multiplierRange, "Creation: Bloodthorn Ferry: damage of the second half's blast to the enemies near Khaslana's blade that the double slash did not hit (an enemy takes the slash or the blast, never both).");
            soulscorchDamage = BindDamage(templateCfg, "Soulscorch Edict", 9.5f, multiplierRange, "Calamity: Soulscorch Edict: the AoE part, dealt to every enemy in the line (the shared part is added to it).");
            if (soulscorchDamage.Value == 15f) // an old default
            {
                soulscorchDamage.Value = (float)soulscorchDamage.DefaultValue;
                Log.Info($"Config: 'Soulscorch Edict' still held the old default 15; updated to the new default {soulscorchDamage.Value} (the shared part is separate now).");
            }
            soulscorchSharedDamage = BindDamage(templateCfg, "Soulscorch Edict Shared", 35f, multiplierRange, "Calamity: Soulscorch Edict: TOTAL damage of the shared part, split evenly over the enemies in the line and raised by 'Soulscorch Edict Shared Bonus Per Enemy' for each of them.");
            soulscorchSharedBonusPerEnemy = templateCfg.Bind("Damage", "Soulscorch Edict Shared Bonus Per Enemy", 0.25f, new ConfigDescription("Calamity: Soulscorch Edict: the shared part's total grows by this fraction per enemy hit, additively (0.25 = +25% each: 4 enemies split 35 x (1 + 0.25 x 4) = 70 = 7000%). Read each cast.", new AcceptableValueRange<float>(0f, 10f)));
            soulscorchAbsorbStrength = templateCfg.Bind("Damage", "Soulscorch Absorb Strength", 0.45f, new ConfigDescription("Calamity: Soulscorch Edict: the slam's damage x (1 + Strength x ln(1 + absorbed / Scale)), where absorbed is the damage taken while countering as a share of max health (before the counter's cut). 0 = no bonus. Read each cast.", new AcceptableValueRange<float>(0f, 100f)));
            soulscorchAbsorbScale = templateCfg.Bind("Damage", "Soulscorch Absorb Scale", 0.1f, new ConfigDescription("Calamity: Soulscorch Edict: the Scale in 'Soulscorch Absorb Strength', a share of max health (0.1 = 10%): absorbing this much gives x (1 + Strength x ln 2). 0 = no bonus. Read each cast.", new AcceptableValueRange<float>(0f, 100f)));
            stardeathMiniDamage = BindDamage(templateCfg, "Stardeath Small Meteor", 10f, multiplierRange, "Foundation: Stardeath Verdict: damage of each of the 16 small meteors (each hits one random enemy).");
            if (stardeathMiniDamage.Value == 6.25f) // an old default
            {
                stardeathMiniDamage.Value = 10f;
                Log.Info("Config: 'Stardeath Small Meteor' still held the old default 6.25; updated to the new default 10.");
            }
            stardeathGiantDamage = BindDamage(templateCfg, "Stardeath Giant Meteor", 100f, multiplierRange, "Foundation: Stardeath Verdict: TOTAL damage of the giant meteor, split evenly over every enemy alive.");

            stardeathCrowdShare = templateCfg.Bind("Damage", "Stardeath Crowd Share", 1f, new ConfigDescription("Foundation: Stardeath Verdict: each enemy beyond 5 when the cast starts adds one small meteor (all small meteors still land over the same time) and raises the cast's total damage (small and giant meteors, the extra meteor included) by this x 1/5 of a normal cast, additively. 1 = every enemy averages what it would take in a 5-enemy cast (+20% total per enemy: 8 enemies = x1.6 the total); 0.5 = half that; 0 = the same total, only spread over more meteors. Multiplies every other bonus, and the Eidolon 6 true damage leaves it out (it stays a 5-enemy cast's hit). Read each cast.", new AcceptableValueRange<float>(0f, 10f)));

            stardeathTrueDamageFraction = templateCfg.Bind("Damage", "Stardeath Eidolon 6 True Damage", 0.36f, new ConfigDescription("Foundation: Stardeath Verdict at 6 Eidolon: right after the giant meteor hits, the enemy with the most health left takes one hit of this fraction of the cast's total damage dealt (small and giant meteors, after armor and crits) as true damage: no armor, block, crit or damage bonus applies (0.36 = 36%, 0 = off). Past 5 enemies it leaves out the crowd bonus (Stardeath Crowd Share), so it stays a 5-enemy cast's hit however many enemies there are (1.2.0, user 2026-11-21: it nuked in AoE). Read each cast.", new AcceptableValueRange<float>(0f, 10f)));

            stardeathScepterDamage = templateCfg.Bind("Damage", "Stardeath Scepter Double Cast Damage", 1.5f, new ConfigDescription("Foundation: Stardeath Verdict with the Ancient Scepter: both casts of the double cast (at 6 Charge) deal their small and giant meteors' damage times this (1.5 = +50% total damage). The Eidolon 6 true damage follows, being a share of the damage dealt. Read each cast.", new AcceptableValueRange<float>(0f, 100f)));

            finalHitDamage = BindDamage(templateCfg, "Final Hit", 200f, multiplierRange, "Final Hit (when Khaslana's form ends): TOTAL damage, split evenly over every enemy alive on the stage. Read at each Final Hit.");
            AcceptableValueRange<int> coreflameRange = new AcceptableValueRange<int>(0, 12);

            letThereBeLightCoreflame = templateCfg.Bind("Coreflame", "Let There Be Light Gain", 2, new ConfigDescription("Coreflame gained per Let There Be Light cast (the skill needs a locked target in range). Read each cast.", coreflameRange));

            formEndCoreflame = templateCfg.Bind("Coreflame", "Form End Gain", 3, new ConfigDescription("Coreflame gained when Khaslana's form ends and he is Phainon again. Read each time the form ends.", coreflameRange));

            itemPickupCoreflame = templateCfg.Bind("Coreflame", "Item Pickup Gain", 1, new ConfigDescription("Coreflame Phainon gains per item he picks up (not as Khaslana; not equipment, temporary or rental items, nor quest items such as Artifact Key, Prison Matrix, Sentry Key and the Cerebellums). Only a pickup that takes his item count above its highest this run counts, so scrapping, printing, cleansing pools and cauldrons give nothing. Read at each pickup.", coreflameRange));

            hurtCoreflame = templateCfg.Bind("Coreflame", "Hurt Gain", 1, new ConfigDescription("Coreflame Phainon gains when he takes damage (any source, damage over time and falls included; not as Khaslana, and not from a hit he ignores while invulnerable). 0 = off. Read at each hit.", coreflameRange));

            hurtCoreflameCooldown = templateCfg.Bind("Coreflame", "Hurt Cooldown", 5f, new ConfigDescription("Seconds after a Hurt Gain before taking damage can give Coreflame again (hits meanwhile give nothing; a hit at the Coreflame cap gives nothing and starts no cooldown). 0 = every hit. Read at each hit.", new AcceptableValueRange<float>(0f, 60f)));

            // Khaslana's transformation.
            khaslanaBaseDuration = templateCfg.Bind("Khaslana", "Base Duration", 20f, "Seconds Khaslana lasts at 0 Eidolon. Read each time the form starts (the timer) and by the HUD ring (its full length).");
            khaslanaDurationPerEidolon = templateCfg.Bind("Khaslana", "Duration Per Eidolon", 0f, "Extra seconds per Eidolon stack. Read each time the form starts (the timer) and by the HUD ring (its full length).");
            khaslanaIdlePause = templateCfg.Bind("Khaslana", "Idle Pause", true, "On: Khaslana's timer pauses while there is no movement input and no skill is being cast (turning the camera does not count). Cutscenes that take control away pause it too. Read live (host).");
            khaslanaHealthBonus = templateCfg.Bind("Khaslana", "Health Bonus", 3f, new ConfigDescription("Khaslana's max-health bonus at 6 Eidolon (3 = +300%, x4). Below that it scales linearly from Health Bonus At 0 Eidolon. It multiplies his max health after every other flat and % bonus, so it multiplies them all instead of adding to them. Quick Fix scales this bonus and the item bonuses, each once, and the two multiply: e.g. at 0 Eidolon (+100%) with 160 base health, one Bison Steak and one Quick Fix, (160 + 25 x 1.5) x (1 + 1 x 1.5) = 493.75. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 100f)));
            khaslanaHealthBonusAtZeroEidolon = templateCfg.Bind("Khaslana", "Health Bonus At 0 Eidolon", 1f, new ConfigDescription("Khaslana's max-health bonus at 0 Eidolon (1 = +100%); each Eidolon stack moves it an equal step toward Health Bonus, reached at 6. Set it equal to Health Bonus for a flat bonus. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 100f)));
            khaslanaDamageBonus = templateCfg.Bind("Khaslana", "Damage Bonus", 0.8f, new ConfigDescription("Khaslana's damage bonus at 6 Eidolon (0.8 = +80%, x1.8). Below that it scales linearly from Damage Bonus At 0 Eidolon. It multiplies his final damage, so it multiplies every other damage bonus (items, other mods' flat damage, Eidolon, item and attack-speed conversion) instead of adding to them. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 100f)));
            khaslanaDamageBonusAtZeroEidolon = templateCfg.Bind("Khaslana", "Damage Bonus At 0 Eidolon", 0.2f, new ConfigDescription("Khaslana's damage bonus at 0 Eidolon (0.2 = +20%); each Eidolon stack moves it an equal step toward Damage Bonus, reached at 6. Set it equal to Damage Bonus for a flat bonus. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 100f)));
            khaslanaArmorBonus = templateCfg.Bind("Khaslana", "Armor Bonus", 0f, new ConfigDescription("Flat armor added while Khaslana (0 by default; e.g. 100 + the default 20 base armor = about 55% less damage taken). Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 10000f)));
            khaslanaBaseHealth = templateCfg.Bind("Khaslana", "Base Health", 160f, new ConfigDescription("Khaslana's level-1 max health in place of Phainon's [Stats] Base Health (+30% of it per level), before items and Health Bonus, so Phainon's base health can change without changing Khaslana's (both 160 by default). Read live (every stat recalculation).", new AcceptableValueRange<float>(1f, 10000f)));
            khaslanaMoveSpeedBonus = templateCfg.Bind("Khaslana", "Move Speed Bonus", 1.5f, new ConfigDescription("Added to his movement-speed multiplier while Khaslana (1.5 = +150%). It adds to his other % movement-speed bonuses (1 + 1.5 = x2.5 with none). Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 100f)));
            khaslanaHealPerCast = templateCfg.Bind("Khaslana", "Heal Per Cast", 0.2f, new ConfigDescription("Fraction of max health Khaslana heals for each skill cast that hits at least one enemy, once per cast on its first hit (0.2 = 20%). Flares of the Burning Sun deals no damage, so it never heals. Read at each heal.", new AcceptableValueRange<float>(0f, 1f)));
            khaslanaBlockSummons = templateCfg.Bind("Khaslana", "Block Summons", true, "No new minions while Khaslana (the transformation already stores or kills his minions, see Store Minions): item and equipment summons fail; Devotion eggs, drone assembly stations and drone pickups are unavailable to him. Drone/turret purchases and drone vendors: with Store Minions on he can buy them and the drone goes straight into storage (temporary, timed summons stay unavailable); with it off they are unavailable to him. Read live.");
            khaslanaStoreMinions = templateCfg.Bind("Khaslana", "Store Minions", true, "On: transforming stores his minions instead of killing them. Each vanishes with its items, equipment and drone upgrades kept, and comes back next to Phainon when the form ends. Temporary summons (Back-up, Gummy Clone, Squid Polyp turrets, Happiest Mask ghosts, temporary drones) still die. Drones and turrets bought as Khaslana are stored too (with Block Summons on), and stored drones can be scrapped at a drone scrapper. At 6 Eidolon the form never ends, so a stored drone stays stored; it can still be scrapped at a drone scrapper. Off: transforming kills every minion. Read at each transformation, and when a minion respawns while he is Khaslana (a save load brings his minions back; with Block Summons on they are stored or killed again).");
            khaslanaHealthGateThreshold = templateCfg.Bind("Khaslana", "Health Gate Threshold", 0.2f, new ConfigDescription("Fraction of max health (health + shield) above which a single hit on Khaslana, after armor, is cut by Health Gate Excess Reduction (0.2 = 20%). One-Shot Protection still applies after it. Health costs of interactables (Shrine of Blood) are never cut. 0 = off. A hidden mechanic: not in the skill descriptions. Read live (every hit, host).", new AcceptableValueRange<float>(0f, 1f)));
            khaslanaHealthGateExcessReduction = templateCfg.Bind("Khaslana", "Health Gate Excess Reduction", 0.9f, new ConfigDescription("How much of a hit's part above the health gate is removed (0.9 = 90%: with 1000 max health and the gate at 0.2, a 900 hit after armor becomes 200 + 70 = 270). Read live (every hit, host).", new AcceptableValueRange<float>(0f, 1f)));
            khaslanaAdaptiveArmor = templateCfg.Bind("Khaslana", "Adaptive Armor", true, "At Eidolon 6, Khaslana has Adaptive Armor, like Mithrix and Voidling: each hit builds armor from its size, by default before the hit lands, 2.5 armor per 1% of max health, no cap, losing 50% per second down to 150, then 15 per second (the Adaptive Armor entries below; vanilla's is 30 per 1% after the hit, up to 400, fading at 40 per second); it resets when he reverts. No item is shown. Read when the form starts (each inventory change, host).");
            khaslanaAdaptiveArmorBeforeHit = templateCfg.Bind("Khaslana", "Adaptive Armor Before Hit", true, "true: a hit builds Khaslana's Adaptive Armor before it lands (from its size before armor), so it is reduced by the armor it builds itself, the first hit too. false: vanilla, the armor builds after the hit, from what it dealt. Armor-piercing hits skip armor, so they always build it after. Read live (every hit, host).");
            khaslanaAdaptiveArmorPerPercent = templateCfg.Bind("Khaslana", "Adaptive Armor Per Percent", 2.5f, new ConfigDescription("Adaptive Armor gained per 1% of max health (health + shield) a hit deals (vanilla 30). With Before Hit on and no cap, no single hit can take more than about 100 / this % of max health before the health gate (2.5 = 40%, 3 = 33%, 5 = 20%, 10 = 10%). Read live (every hit, host).", new AcceptableValueRange<float>(0f, 1000f)));
            khaslanaAdaptiveArmorCap = templateCfg.Bind("Khaslana", "Adaptive Armor Cap", 0f, new ConfigDescription("Most Adaptive Armor Khaslana can build (vanilla 400). 0 = no cap. Read live (every hit, host).", new AcceptableValueRange<float>(0f, 1e7f)));
            khaslanaAdaptiveArmorDrain = templateCfg.Bind("Khaslana", "Adaptive Armor Drain", 0f, new ConfigDescription("Adaptive Armor lost per second above the floor, a flat amount (vanilla 40). Applied before Drain Fraction. Read live (every tick, host).", new AcceptableValueRange<float>(0f, 1e7f)));
            khaslanaAdaptiveArmorDrainFraction = templateCfg.Bind("Khaslana", "Adaptive Armor Drain Fraction", 0.5f, new ConfigDescription("Fraction of the current Adaptive Armor lost per second above the floor (0.5 = it halves every second; vanilla 0). Read live (every tick, host).", new AcceptableValueRange<float>(0f, 1f)));
            khaslanaAdaptiveArmorFloor = templateCfg.Bind("Khaslana", "Adaptive Armor Floor", 150f, new ConfigDescription("Above this much Adaptive Armor, Drain and Drain Fraction apply and stop at it; at or below it, Floor Drain applies instead, so a big hit leaves some armor for the hits after it. 0 = no floor (vanilla). Read live (every tick, host).", new AcceptableValueRange<float>(0f, 1e7f)));
            khaslanaAdaptiveArmorFloorDrain = templateCfg.Bind("Khaslana", "Adaptive Armor Floor Drain", 15f, new ConfigDescription("Adaptive Armor lost per second at or below the floor, a flat amount (150 at 15 = 10 s). Read live (every tick, host).", new AcceptableValueRange<float>(0f, 1e7f)));
            khaslanaForcedStateGuard = templateCfg.Bind("Khaslana", "Forced State Guard", PhainonMod.Hooks.ForcedStateGuard.Mode.Block, "Crowd control that other mods force straight onto a body's state machines, skipping the game's stun and freeze immunity (Risk of Ruina's Lock, an enemy's Backwards Clock, grabs). Block refuses it, and any other mod's state, on Khaslana and during the transformation and Final Hit cinematics; Log lets it through and only writes what it would refuse to the BepInEx log; Off. Each refused state is logged once per game launch, with the mod it came from. Read live.");
            khaslanaAllowedForcedStates = templateCfg.Bind("Khaslana", "Allowed Forced States", "", "Exceptions to Forced State Guard, comma-separated: a state's class name (StunState, LockState) or a mod's assembly name as the guard's log line shows it (Starstorm2). Read live.");

            // Khaslana's skill damage scaling across 0-6 Eidolon: a fraction at 0 Eidolon reaching 100% at max Eidolon
            // (see KhaslanaEidolonSkillFactor).
            khaslanaSkillDamageAtZeroEidolon = templateCfg.Bind("Eidolon", "Khaslana Skill Damage At 0 Eidolon", 0.3f, new ConfigDescription("Fraction of Khaslana's skill damage (Bloodthorn Ferry, Soulscorch Edict, Stardeath Verdict and the Final Hit) dealt at 0 Eidolon (0.3 = 30%), reaching 100% at 6. Between them it is bent so his total damage (with Damage Bonus and the per-stack multiplier) grows by the same percentage each Eidolon (defaults: 30, 36, 44, 54, 66, 81, 100%). 1 = no Eidolon scaling. The skill descriptions show the 0-Eidolon numbers (after a restart). Read each hit (Bloodthorn Ferry on its player's machine, the rest on the host).", new AcceptableValueRange<float>(0f, 1f)));

            // A damage multiplier per Eidolon stack, in both forms: 1.1 = each stack multiplies by 1.1.
            eidolonDamageMultiplier = templateCfg.Bind("Eidolon", "Damage Multiplier Per Stack", 1f, new ConfigDescription("Damage multiplier per Eidolon stack, in both forms, multiplicative with itself and everything else (1.1 = x1.1, 3 stacks x1.331). 1 = no bonus (the default since 1.1.0: Eidolon raises the proc-item conversion rates instead, see [Proc Conversion] Rate Scale). Read live (every stat recalculation).", new AcceptableValueRange<float>(1f, 3f)));

            khaslanaArmorPen = templateCfg.Bind("Eidolon", "Eidolon 2 Armor Penetration", 0.2f, new ConfigDescription("From 2 Eidolon, every Khaslana hit ignores this much of the enemy's armor damage reduction, in points (0.2: 500 armor's 83% becomes 63%, 0 armor becomes -20%, i.e. +20% damage). 0 = off. Read live (every hit, host).", new AcceptableValueRange<float>(0f, 1f)));

            baseHealth = templateCfg.Bind("Stats", "Base Health", 160f, new ConfigDescription("Phainon's max health at level 1; +30% of it per level (the game's own rule). Khaslana uses [Khaslana] Base Health instead. Read at startup.", new AcceptableValueRange<float>(1f, 10000f)));

            baseRegen = templateCfg.Bind("Stats", "Base Regen", 1.5f, new ConfigDescription("Health regenerated per second at level 1; +20% of it per level. Read at startup.", new AcceptableValueRange<float>(0f, 1000f)));

            baseDamage = templateCfg.Bind("Stats", "Base Damage", 13f, new ConfigDescription("Damage stat at level 1; +20% of it per level. Every skill's damage is a multiple of this. Read at startup.", new AcceptableValueRange<float>(0.1f, 1000f)));

            baseArmor = templateCfg.Bind("Stats", "Base Armor", 20f, new ConfigDescription("Armor (no growth per level). Read at startup.", new AcceptableValueRange<float>(-100f, 10000f)));

            baseMoveSpeed = templateCfg.Bind("Stats", "Base Move Speed", 7f, new ConfigDescription("Movement speed in metres per second (no growth per level). Read at startup.", new AcceptableValueRange<float>(1f, 50f)));

            procConversionWhite = templateCfg.Bind("Proc Conversion", "White", 0.025f, "Damage bonus per stack of a white proc item (0.05 = +5%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionGreen = templateCfg.Bind("Proc Conversion", "Green", 0.065f, "Damage bonus per stack of a green proc item (0.15 = +15%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionRed = templateCfg.Bind("Proc Conversion", "Red", 0.2f, "Damage bonus per stack of a red proc item (0.3 = +30%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionBoss = templateCfg.Bind("Proc Conversion", "Boss", 0.15f, "Damage bonus per stack of a boss (yellow) proc item (0.15 = +15%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionCursed = templateCfg.Bind("Proc Conversion", "Cursed", 0.15f, "Damage bonus per stack of a Cursed-tier (Hallowed Cauldron) item (0.15 = +15%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionCooked = templateCfg.Bind("Proc Conversion", "Cooked", 0.25f, "Damage bonus per stack of a cooked (FoodTier, Wandering Chef) item (0.3 = +30%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            procConversionGod = templateCfg.Bind("Proc Conversion", "God", 0.5f, "Damage bonus per stack of a God-tier item of Siv's Content Pack (Shrine of Judgement rewards) (0.5 = +50%). Stacks of one tier add together (1 + rate x stacks); the tiers multiply each other and every other damage bonus. Read live (every stat recalculation).");

            attackSpeedConversion = templateCfg.Bind("Proc Conversion", "Attack Speed", 1f, new ConfigDescription("Fraction of his attack-speed bonus that becomes damage (1 = +30% attack speed gives +30% damage, 0.5 = +15%, 0 = none). Attack speed itself never applies to him either way. Multiplicative with every other damage bonus. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 10f)));
            procConversionScaleAtZeroEidolon = templateCfg.Bind("Proc Conversion", "Rate Scale At 0 Eidolon", 1.2f, new ConfigDescription("Multiplies every tier's rate above at 0 Eidolon (1.2: white 2.5% -> 3%); each Eidolon stack moves it an equal step toward Rate Scale At 6 Eidolon. Both forms. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 10f)));
            procConversionScaleAtMaxEidolon = templateCfg.Bind("Proc Conversion", "Rate Scale At 6 Eidolon", 1.8f, new ConfigDescription("Multiplies every tier's rate above at 6 Eidolon (1.8: white 2.5% -> 4.5%, red 20% -> 36%). Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 10f)));
            itemConversionRate = config.Bind("Proc Conversion", "Item Conversion Rate", 1f, new ConfigDescription("Scales the damage Phainon gets from items. Lower this if you think he scales too hard. All players should use the same value.", new AcceptableValueRange<float>(0f, 10f)));
            itemConversionRate.SettingChanged += delegate
            {
                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    if (body) body.MarkAllStatsDirty();
                }
            };
            cloverExponent = templateCfg.Bind("Proc Conversion", "Clover", 0.15f, new ConfigDescription("57 Leaf Clover: the first stack raises the proc-item damage multiplier (all tiers together, not attack speed) to the power 1 + this (0.15: x4 becomes x4.9, x20 becomes x31). 0 = no effect. Clover keeps its luck. Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 5f)));
            cloverExponentPerStack = templateCfg.Bind("Proc Conversion", "Clover Per Extra Stack", 0.15f, new ConfigDescription("Added to the Clover power for each 57 Leaf Clover stack after the first (0.15: two stacks = power 1.3, three = 1.45). Read live (every stat recalculation).", new AcceptableValueRange<float>(0f, 5f)));

            extraConvertedItems = templateCfg.Bind("Proc Conversion", "Extra Converted Items", "", "Internal item names (ItemDef asset names, e.g. BleedOnHit, ChainLightningVoid), comma separated, converted on top of the built-in list. A listed item is switched off on his body, and each stack adds the White/Green/Red/Boss/Cursed/Cooked/God damage bonus above by the item's tier; void items use the tier of the item they corrupt. The built-in list (vanilla and the supported item mods) is not editable; 'Never Converted Items' takes items out of it. Unknown names and non-standard tiers are skipped (see the 'ProcItemTable:' log line). Read once when the item catalog is ready (startup).");
            neverConvertedItems = templateCfg.Bind("Proc Conversion", "Never Converted Items", "", "Internal item names, comma separated, never converted: they are not switched off on his body and give no damage bonus. Wins over the built-in list and over 'Extra Converted Items'. Unknown names are skipped (see the 'ProcItemTable:' log line). Read once when the item catalog is ready (startup).");
            procItemNames = templateCfg.Bind("Proc Conversion", "Items", defaultItems, "Replaced by Extra Converted Items and Never Converted Items.");
            procModdedItemNames = templateCfg.Bind("Proc Conversion", "Modded Items", defaultModdedItems, "Replaced by Extra Converted Items and Never Converted Items.");

            // Older defaults of the modded list (still with Needles) move to the current one.
            if (procModdedItemNames.Value == "Malice, StrangeCan, Needles, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack" || procModdedItemNames.Value == "Malice, StrangeCan, Needles, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore")
            {
                procModdedItemNames.Value = defaultModdedItems;
                Log.Info("Config: 'Modded Items' still held an old default; updated to the new default (EnemiesReturns, Risk of Ruina and the 2026-11-11 item mods added).");
            }

        }

        // Khaslana's skill damage factor at the given Eidolon: it moves geometrically from the scaled 0-Eidolon total to the
        // full total at max Eidolon, divided by his current total, so his total damage grows by the same percentage each
        // stack. Read live.
        internal static float KhaslanaEidolonSkillFactor(int eidolon)
        {
            float baseAtZero = khaslanaSkillDamageAtZeroEidolon == null ? 1f : Mathf.Clamp01(khaslanaSkillDamageAtZeroEidolon.Value); // null reads as unscaled (full damage)
            const int max = PhainonMod.Core.PhainonMasterState.MaxEidolon;
            int current = Mathf.Clamp(eidolon, 0, max);
            if (current >= max) return 1f; // at max Eidolon: unscaled
            float atZero = baseAtZero * (1f + PhainonMod.Hooks.StatHooks.KhaslanaDamageMultAdd(0));
            float atMax = 1f + PhainonMod.Hooks.StatHooks.KhaslanaDamageMultAdd(max);
            float atCurrent = Mathf.Max(0.0001f, 1f + PhainonMod.Hooks.StatHooks.KhaslanaDamageMultAdd(current));

            float fraction = (float)current / max;
            return Mathf.Pow(atZero, 1f - fraction) * Mathf.Pow(atMax, fraction) / atCurrent;
        }

        // The tier rate scale at the given Eidolon, moving linearly from the 0-Eidolon value to the 6-Eidolon value, times the
        // Item Conversion Rate knob.
        internal static float ProcConversionScale(int eidolon)
        {
            if (procConversionScaleAtZeroEidolon == null || procConversionScaleAtMaxEidolon == null) return 1f; // unbound config reads as no scaling

            float t = Mathf.Clamp01(eidolon / 6f);
            float knob = itemConversionRate != null ? Mathf.Max(0f, itemConversionRate.Value) : 1f; // null reads as unscaled
            return Mathf.Max(0f, Mathf.Lerp(procConversionScaleAtZeroEidolon.Value, procConversionScaleAtMaxEidolon.Value, t)) * knob;
        }

        // Moves every entry still holding an old default to the current one (values matching none of the old defaults are
        // left alone), once per config version. One log line lists the moved entries.
        private static void MigrateDefaults(ConfigFile config)
        {
            const string defaultModdedItems = "Malice, StrangeCan, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea, CLASSICITEMSRETURNS_ITEM_BITTERROOT, CLASSICITEMSRETURNS_ITEM_FIRESHIELD, CLASSICITEMSRETURNS_ITEM_BOXINGGLOVES, CLASSICITEMSRETURNS_ITEM_MORTARTUBE, CLASSICITEMSRETURNS_ITEM_PRISONSHACKLES, CLASSICITEMSRETURNS_ITEM_ROYALMEDALLION, CLASSICITEMSRETURNS_ITEM_SMARTSHOPPER, CLASSICITEMSRETURNS_ITEM_HYPERTHREADER, CLASSICITEMSRETURNS_ITEM_PERMAFROST, CLASSICITEMSRETURNS_ITEM_THALLIUM, SS2U_MoltenCoin, SS2U_Trematode, SS2U_PoisonOnHit, SS2U_DroidHead, SS2U_StirringSoul, SS2U_ErraticGadget, ITEM_BONERS, ITEM_SHELL_PLATING, ITEM_PLANKTON, TARGETING_MATRIX_FAITHFUL_TARGETING_MATRIX_ITEM, NOXIOUS_SLIMES_FAITHFUL_NOXIOUS_SLIME_ITEM, COLLECTORS_VISION_WITH_APPRAISERS_EYE_FAITHFUL_APPRAISERS_EYE_ITEM, ITEM_NAIL_BOMB, ITEM_WITCHES_RING, ITEM_BLOODTHIRSTY_SHIELD, VV_ITEM_CRYOCANISTER_ITEM, VV_ITEM_EXEBLADE_ITEM, VV_ITEM_CORE_ITEM, VV_ITEM_EXT_EXHAUST_ITEM, ITEM_SANDSWEPT_AMBER_KNIFE, ITEM_SANDSWEPT_TEMPORAL_TRANSISTOR, ITEM_SANDSWEPT_SMOULDERING_DOCUMENT, ITEM_SANDSWEPT_SUN_FRAGMENT, ITEM_SANDSWEPT_BLEEDING_WITNESS, ITEM_SANDSWEPT_MILLENIUM, ITEM_SANDSWEPT_PRESERVED_ATOLL, ITEM_SANDSWEPT_SACRIFICIAL_BAND, ITEM_SANDSWEPT_CEREMONIAL_JAR, ITEM_SANDSWEPT_FESTERING_HUNGER, itembarriercrit, itemenigmatickeycard, itemextractor, itembleedcripple, EDIBLEGLUE, MILKCARTON, THUMBTACK, HOLYWATER, SOULRING, ABACUS, BLOODDICE, MAGNIFYINGGLASS, PERMAFROST, PHOTODIODE, BROKENMASK, RUSTEDTROWEL, IRONHEART, BRASSKNUCKLES, GuinsoosRageblade, Heartsteel, KrakenSlayer, MejaisSoulstealer, LiandrysAnguish, EXPEDITION_BIODUDE, EXPEDITION_NITROGEN, ITEM_HEALING_BAND, ITEM_BARRIER_BAND, ITEM_NOVA_BAND, CGMOptionSeed, LITLegacyBECKONINGCAT, LITLegacyBITTERROOT, LITLegacyHITLIST, LITLegacyMEATNUGGET, LITLegacyPRISONSHACKLES, LITLegacyREPULSIONARMOR, LITLegacyTELESCOPICSIGHT, LITLegacyTHALLIUM, LITLegacyWICKEDRING, Apathy, AtgPrototype, DropOfNecrosis, ElderMutagen, ScatteredReflection, SpatteredCollection, TheUnforgivable, MysticsItems_DroneWires, MysticsItems_ElitePotion, MysticsItems_ExplosivePickups, MysticsItems_MarwanAsh1, MysticsItems_MarwanAsh2, MysticsItems_MarwanAsh3, MysticsItems_MysticSword, MysticsItems_SnowRing, MysticsItems_StarBook, MysticsItems_Voltmeter, MysticsItems_VyraelCommandments, DoubleProjectiles, FireEye, FrenzyOnBossKill, GodMode, IgniteOnHit, ImpsEye, MushroomOnKill, NullSeed, OrbitingConstructs, ProjectileKiller, SameEliteDamageBonus, Shieldbreaker, SivsWispOnKill, SmiteOnHit, StickyBombVoid, Tarbine, Tentacle, ThunderAura, VoidEye, ITEM_BRACELET, ITEM_BloodMask, ITEM_DOTPROCS, ITEM_IGNITEONKILLFREEZE, ITEM_IGNITEONKILLGUP, ITEM_IGNITEONKILLHEAL, ITEM_IGNITEONKILLPRESSURE, ITEM_PERMASPIKE, AlteredSoul, DeepVoidSignal, Dreadleech, DrenchedPerforator, EffigyOfRot, HydraTooth, RebelSoul, ShimmeringNautilus, Skullsprout, SplitNucleus, TenebralGland, ViscousPot, VoidWatch, Wellies, Xenobacteria, Arcfire, AwesomePie, Bident, BundleOfTNT, DragonGem, FreezeTome, FreshMeat, GreenHerb, PerfectApple, RedATG, Trident, WispFlask, ITEM_MELTDOWN_BUSTEDVENT, ITEM_MELTDOWN_CHARCOAL, ITEM_MELTDOWN_LEAKYREACTORCOOLANT, ITEM_MELTDOWN_PLUTONIUMROUNDS, ITEM_MELTDOWN_URANIUMFUELRODS, ITEM_MELTDOWN_VOLATILETHORIUMBATTERY, BloodCandiedEye, CarbonatedStorm, PrimitiveClaws, SS2Lost_BaneFlask, SS2Lost_WickedStaff, VV_ITEM_BEES_ITEM, EyeOfTheStorm_Stormbound";

            ConfigEntry<int> version = config.Bind("Internal", "Config Version", 0, "Which default migrations this file has been through (1 = the 1.0.0 defaults, 2 = the 30% health gate, 3 = Brilliant Behemoth out of the converted Items, 4 = Sanguine Chalice into them, 5 = the 2026-11-08 defaults, 6 = the 2026-11-10 defaults, 7 = the Soulscorch Edict damage, 8 = the 2026-11-11 Modded Items, 9 = the 1.0.1 Bloodthorn Ferry and Soulscorch Edict damage, 10 = the 1.1.0 base health and regen, 11 = the 1.1.0 Eidolon-scaled conversion and Clover, 12 = base health back to 160, 13 = the 1.1.2 Adaptive Armor, 14 = its 2.5 rate and 75% drain, 15 = its 50% drain above a 150 floor, 16 = the 225 m Soulscorch counter field, 17 = the second 1.2.0 Soulscorch tuning, 18 = Cursed at Boss's rate, 19 = edited Items / Modded Items moved to Extra / Never Converted Items). Do not edit.");
            if (version.Value >= CurrentConfigVersion) return;

            int before = version.Value;
            var moved = new System.Collections.Generic.List<string>();

            // Moves a value matching any of the old defaults to the current one (leaves user values alone).
            void Move(ConfigEntry<float> entry, float[] oldDefaults)
            {
                float value = entry.Value;
                foreach (float old in oldDefaults)
                {
                    if (Mathf.Approximately(value, old) && !Mathf.Approximately(value, (float)entry.DefaultValue))
                    {
                        entry.Value = (float)entry.DefaultValue;
                        moved.Add($"{entry.Definition.Key} {value} -> {entry.Value}");
                        return;
                    }
                }
            }

            // v1: the 1.0.0 defaults.
            if (version.Value < 1)
            {
                Move(slashDamage, new[] { 2f });
                Move(letThereBeLightDamage, new[] { 5f });
                Move(khaslanaBaseDuration, new[] { 30f });
                Move(khaslanaDurationPerEidolon, new[] { 5f });
                Move(khaslanaArmorBonus, new[] { 100f, 500f });
                Move(khaslanaLockRange, new[] { 60f });
                Move(procConversionWhite, new[] { 0.05f, 0.1f });
                Move(procConversionGreen, new[] { 0.15f, 0.3f });
                Move(procConversionRed, new[] { 0.3f, 0.75f });
                Move(procConversionBoss, new[] { 0.15f });
                Move(procConversionCursed, new[] { 0.3f, 0.75f });
                Move(procConversionCooked, new[] { 0.3f, 0.75f });
                Move(attackSpeedConversion, new[] { 1f });
                Move(letThereBeLightMaxRange, new[] { 12f });
                Move(strideCooldown, new[] { 5f });
                Move(strideDistance, new[] { 20f });
                Move(beginningOfTheEndCooldown, new[] { 15f });
                Move(beginningOfTheEndRadius, new[] { 30f, 20f });
                Move(beginningOfTheEndExecuteMaxHealth, new[] { 150f });
                Move(soulscorchCooldown, new[] { 10f });
                Move(flaresFallbackDistance, new[] { 25f });
                Move(baseHealth, new[] { 150f });
                Move(baseDamage, new[] { 12f });
                if (lobbyFaceCamera.Value) { lobbyFaceCamera.Value = false; moved.Add("Face Camera true -> false"); }
                // The old modded default still listing Needles moves to the current one.
                if (procModdedItemNames.Value == "Malice, StrangeCan, Needles, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea")
                {
                    procModdedItemNames.Value = defaultModdedItems;
                    moved.Add("Modded Items (Needles left out)");
                }
            }

            // v2: the 30% health gate.
            if (version.Value < 2) Move(khaslanaHealthGateThreshold, new[] { 0.5f });

            // v3: Brilliant Behemoth out of the converted Items (whole-word match).
            if (version.Value < 3)
            {
                string items = procItemNames.Value ?? "";
                string scrubbed = Regex.Replace(items, @"(?<![A-Za-z0-9_])Behemoth(?![A-Za-z0-9_])\s*[,;]?\s*", "");
                if (scrubbed != items)
                {
                    procItemNames.Value = scrubbed.TrimEnd(' ', ',', ';');
                    moved.Add($"Items (Behemoth left out)");
                }
            }

            // v4: Sanguine Chalice into the converted Items (whole-word match).
            if (version.Value < 4)
            {
                string items = (procItemNames.Value ?? "").Trim().TrimEnd(',', ';').TrimEnd();
                if (!Regex.IsMatch(items, @"(?<![A-Za-z0-9_])SanguineChalice(?![A-Za-z0-9_])"))
                {
                    procItemNames.Value = items.Length == 0 ? "SanguineChalice" : items + ", SanguineChalice";
                    moved.Add($"Items (Sanguine Chalice added)");
                }
            }

            // v5: the 2026-11-08 defaults.
            if (version.Value < 5)
            {
                Move(finalHitDamage, new[] { 150f });
                Move(stardeathScepterDamage, new[] { 1.3f });
                Move(procConversionWhite, new[] { 0.03125f });
                Move(procConversionGreen, new[] { 0.08125f });
                Move(procConversionRed, new[] { 0.25f });
                Move(procConversionBoss, new[] { 0.1875f });
                Move(procConversionCursed, new[] { 0.25f });
                Move(attackSpeedConversion, new[] { 0.7f });
                Move(cloverExponent, new[] { 0.5f });
                Move(cloverExponentPerStack, new[] { 0.5f });
                Move(strideDistance, new[] { 40f });
                Move(soulscorchLength, new[] { 92f });
                Move(soulscorchWidth, new[] { 42f });
                Move(baseHealth, new[] { 180f });
            }

            // v6: the 2026-11-10 defaults.
            if (version.Value < 6)
            {
                Move(khaslanaHealthGateThreshold, new[] { 0.3f });
                Move(strideDuration, new[] { 0.3f });
                Move(soulscorchCooldown, new[] { 7f });
                Move(stageEntranceHeight, new[] { 4f });
            }

            // v7: the Soulscorch Edict damage.
            if (version.Value < 7)
            {
                Move(soulscorchDamage, new[] { 3f });
                Move(soulscorchSharedDamage, new[] { 10f });
                Move(soulscorchSharedBonusPerEnemy, new[] { 0.2f });
            }

            // v8: the 2026-11-11 Modded Items (whole-list match).
            if (version.Value < 8 && procModdedItemNames.Value == "Malice, StrangeCan, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea")
            {
                procModdedItemNames.Value = defaultModdedItems;
                moved.Add("Modded Items (13 item mods added)");
            }

            // v9: the 1.0.1 Bloodthorn Ferry and Soulscorch Edict damage.
            if (version.Value < 9)
            {
                Move(bloodthornFirstDamage, new[] { 1.5f });
                Move(bloodthornSecondDamage, new[] { 3.5f });
                Move(bloodthornBlastDamage, new[] { 2f });
                Move(soulscorchDamage, new[] { 4f, 3f });
                Move(soulscorchSharedDamage, new[] { 15f, 10f });
            }

            // v10: the 1.1.0 base health and regen.
            if (version.Value < 10)
            {
                Move(baseHealth, new[] { 180f, 150f });
                Move(baseRegen, new[] { 2.5f });
            }

            // v11: the 1.1.0 Eidolon-scaled conversion and Clover.
            if (version.Value < 11)
            {
                Move(eidolonDamageMultiplier, new[] { 1.1f });
                Move(cloverExponent, new[] { 0.2f });
                Move(cloverExponentPerStack, new[] { 0.1f });
            }

            // v12: base health back to 160.
            if (version.Value < 12) Move(baseHealth, new[] { 120f });

            // v13: the 1.1.2 Adaptive Armor.
            if (version.Value < 13)
            {
                if (!khaslanaAdaptiveArmorBeforeHit.Value) { khaslanaAdaptiveArmorBeforeHit.Value = true; moved.Add("Adaptive Armor Before Hit False -> True"); }
                Move(khaslanaAdaptiveArmorPerPercent, new[] { 30f });
                Move(khaslanaAdaptiveArmorCap, new[] { 400f });
                Move(khaslanaAdaptiveArmorDrain, new[] { 40f });
                Move(khaslanaAdaptiveArmorDrainFraction, new[] { 0f });
            }

            // v14: the Adaptive Armor rate and drain.
            if (version.Value < 14)
            {
                Move(khaslanaAdaptiveArmorPerPercent, new[] { 3f });
                Move(khaslanaAdaptiveArmorDrainFraction, new[] { 0.5f });
            }

            // v15: the drain fraction above the floor.
            if (version.Value < 15) Move(khaslanaAdaptiveArmorDrainFraction, new[] { 0.75f });

            // v16: the Soulscorch counter field.
            if (version.Value < 16) Move(soulscorchBraceFieldRadius, new[] { 150f });

            // v17: the second 1.2.0 Soulscorch tuning.
            if (version.Value < 17)
            {
                Move(soulscorchBraceFieldRadius, new[] { 225f });
                Move(soulscorchBraceDamageReduction, new[] { 0.99f });
                Move(soulscorchBraceHitboxScale, new[] { 2f });
                Move(soulscorchLength, new[] { 100f });
            }
            // v18: Cursed at Boss's rate.
            if (version.Value < 18)
            {
                Move(procConversionCursed, new[] { 0.2f });
            }

            // v19: edited Items / Modded Items moved to Extra / Never Converted Items.
            if (version.Value < CurrentConfigVersion) MoveEditedItemLists();

            version.Value = CurrentConfigVersion;
            Log.Info(moved.Count == 0 ? $"Config: version {before} -> {CurrentConfigVersion}, no old defaults to move." : $"Config: version {before} -> {CurrentConfigVersion}, moved {moved.Count} entries from an old default to the " + $"current one: {string.Join("; ", moved)}.");
        }

        // A file whose Items or Modded Items holds user edits moves them over: each name the edited lists convert beyond
        // the built-in lists goes to Extra Converted Items, each built-in name they leave out to Never Converted Items.
        private static void MoveEditedItemLists()
        {
            const string defaultItems = "Firework, Squid, BleedOnHit, StickyBomb, Tooth, BarrierOnKill, IgniteOnKill, Seed, SlowOnHit, Missile, ChainLightning, IceRing, FireRing, DeathMark, HealOnCrit, AttackSpeedOnCrit, ExplodeOnDeath, Infusion, Bandolier, BonusGoldPackOnKill, WarCryOnMultiKill, BounceNearby, ArmorReductionOnHit, Dagger, Talisman, HeadHunter, KillEliteFrenzy, GhostOnKill, Plant, Icicle, LaserTurbine, BleedOnHitAndExplode, FireballsOnHit, LightningStrikeOnHit, ShockNearby, Thorns, StunChanceOnHit, MoveSpeedOnKill, StrengthenBurn, PermanentDebuffOnHit, MoreMissile, MinorConstructOnKill, PrimarySkillShuriken, BleedOnHitVoid, CritGlassesVoid, SlowOnHitVoid, MissileVoid, ChainLightningVoid, ElementalRingVoid, ExplodeOnDeathVoid, IncreaseDamageOnMultiKill, IncreasePrimaryDamage, TriggerEnemyDebuffs, MeteorAttackOnHighDamage, StunAndPierce, ItemDropChanceOnKill, KnockBackHitEnemies, SharedSuffering, CritAtLowerElevation, WyrmOnHit, GhostBlades, GoldenGoose, WispOnKill, CausticPheromones, DreamDemon, VileCenser, SanguineChalice";
            const string defaultModdedItems = "Malice, StrangeCan, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea, CLASSICITEMSRETURNS_ITEM_BITTERROOT, CLASSICITEMSRETURNS_ITEM_FIRESHIELD, CLASSICITEMSRETURNS_ITEM_BOXINGGLOVES, CLASSICITEMSRETURNS_ITEM_MORTARTUBE, CLASSICITEMSRETURNS_ITEM_PRISONSHACKLES, CLASSICITEMSRETURNS_ITEM_ROYALMEDALLION, CLASSICITEMSRETURNS_ITEM_SMARTSHOPPER, CLASSICITEMSRETURNS_ITEM_HYPERTHREADER, CLASSICITEMSRETURNS_ITEM_PERMAFROST, CLASSICITEMSRETURNS_ITEM_THALLIUM, SS2U_MoltenCoin, SS2U_Trematode, SS2U_PoisonOnHit, SS2U_DroidHead, SS2U_StirringSoul, SS2U_ErraticGadget, ITEM_BONERS, ITEM_SHELL_PLATING, ITEM_PLANKTON, TARGETING_MATRIX_FAITHFUL_TARGETING_MATRIX_ITEM, NOXIOUS_SLIMES_FAITHFUL_NOXIOUS_SLIME_ITEM, COLLECTORS_VISION_WITH_APPRAISERS_EYE_FAITHFUL_APPRAISERS_EYE_ITEM, ITEM_NAIL_BOMB, ITEM_WITCHES_RING, ITEM_BLOODTHIRSTY_SHIELD, VV_ITEM_CRYOCANISTER_ITEM, VV_ITEM_EXEBLADE_ITEM, VV_ITEM_CORE_ITEM, VV_ITEM_EXT_EXHAUST_ITEM, ITEM_SANDSWEPT_AMBER_KNIFE, ITEM_SANDSWEPT_TEMPORAL_TRANSISTOR, ITEM_SANDSWEPT_SMOULDERING_DOCUMENT, ITEM_SANDSWEPT_SUN_FRAGMENT, ITEM_SANDSWEPT_BLEEDING_WITNESS, ITEM_SANDSWEPT_MILLENIUM, ITEM_SANDSWEPT_PRESERVED_ATOLL, ITEM_SANDSWEPT_SACRIFICIAL_BAND, ITEM_SANDSWEPT_CEREMONIAL_JAR, ITEM_SANDSWEPT_FESTERING_HUNGER, itembarriercrit, itemenigmatickeycard, itemextractor, itembleedcripple, EDIBLEGLUE, MILKCARTON, THUMBTACK, HOLYWATER, SOULRING, ABACUS, BLOODDICE, MAGNIFYINGGLASS, PERMAFROST, PHOTODIODE, BROKENMASK, RUSTEDTROWEL, IRONHEART, BRASSKNUCKLES, GuinsoosRageblade, Heartsteel, KrakenSlayer, MejaisSoulstealer, LiandrysAnguish, EXPEDITION_BIODUDE, EXPEDITION_NITROGEN, ITEM_HEALING_BAND, ITEM_BARRIER_BAND, ITEM_NOVA_BAND, CGMOptionSeed, LITLegacyBECKONINGCAT, LITLegacyBITTERROOT, LITLegacyHITLIST, LITLegacyMEATNUGGET, LITLegacyPRISONSHACKLES, LITLegacyREPULSIONARMOR, LITLegacyTELESCOPICSIGHT, LITLegacyTHALLIUM, LITLegacyWICKEDRING, Apathy, AtgPrototype, DropOfNecrosis, ElderMutagen, ScatteredReflection, SpatteredCollection, TheUnforgivable, MysticsItems_DroneWires, MysticsItems_ElitePotion, MysticsItems_ExplosivePickups, MysticsItems_MarwanAsh1, MysticsItems_MarwanAsh2, MysticsItems_MarwanAsh3, MysticsItems_MysticSword, MysticsItems_SnowRing, MysticsItems_StarBook, MysticsItems_Voltmeter, MysticsItems_VyraelCommandments, DoubleProjectiles, FireEye, FrenzyOnBossKill, GodMode, IgniteOnHit, ImpsEye, MushroomOnKill, NullSeed, OrbitingConstructs, ProjectileKiller, SameEliteDamageBonus, Shieldbreaker, SivsWispOnKill, SmiteOnHit, StickyBombVoid, Tarbine, Tentacle, ThunderAura, VoidEye, ITEM_BRACELET, ITEM_BloodMask, ITEM_DOTPROCS, ITEM_IGNITEONKILLFREEZE, ITEM_IGNITEONKILLGUP, ITEM_IGNITEONKILLHEAL, ITEM_IGNITEONKILLPRESSURE, ITEM_PERMASPIKE, AlteredSoul, DeepVoidSignal, Dreadleech, DrenchedPerforator, EffigyOfRot, HydraTooth, RebelSoul, ShimmeringNautilus, Skullsprout, SplitNucleus, TenebralGland, ViscousPot, VoidWatch, Wellies, Xenobacteria, Arcfire, AwesomePie, Bident, BundleOfTNT, DragonGem, FreezeTome, FreshMeat, GreenHerb, PerfectApple, RedATG, Trident, WispFlask, ITEM_MELTDOWN_BUSTEDVENT, ITEM_MELTDOWN_CHARCOAL, ITEM_MELTDOWN_LEAKYREACTORCOOLANT, ITEM_MELTDOWN_PLUTONIUMROUNDS, ITEM_MELTDOWN_URANIUMFUELRODS, ITEM_MELTDOWN_VOLATILETHORIUMBATTERY, BloodCandiedEye, CarbonatedStorm, PrimitiveClaws, SS2Lost_BaneFlask, SS2Lost_WickedStaff, VV_ITEM_BEES_ITEM, EyeOfTheStorm_Stormbound";
            // The modded list as it stood before the later item mods were added.
            const string olderModdedItems = "Malice, StrangeCan, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack, ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore, RuinaArbitersTrophy, RuinaBlackTea, CLASSICITEMSRETURNS_ITEM_BITTERROOT, CLASSICITEMSRETURNS_ITEM_FIRESHIELD, CLASSICITEMSRETURNS_ITEM_BOXINGGLOVES, CLASSICITEMSRETURNS_ITEM_MORTARTUBE, CLASSICITEMSRETURNS_ITEM_PRISONSHACKLES, CLASSICITEMSRETURNS_ITEM_ROYALMEDALLION, CLASSICITEMSRETURNS_ITEM_SMARTSHOPPER, CLASSICITEMSRETURNS_ITEM_HYPERTHREADER, CLASSICITEMSRETURNS_ITEM_PERMAFROST, CLASSICITEMSRETURNS_ITEM_THALLIUM, SS2U_MoltenCoin, SS2U_Trematode, SS2U_PoisonOnHit, SS2U_DroidHead, SS2U_StirringSoul, SS2U_ErraticGadget, ITEM_BONERS, ITEM_SHELL_PLATING, ITEM_PLANKTON, TARGETING_MATRIX_FAITHFUL_TARGETING_MATRIX_ITEM, NOXIOUS_SLIMES_FAITHFUL_NOXIOUS_SLIME_ITEM, COLLECTORS_VISION_WITH_APPRAISERS_EYE_FAITHFUL_APPRAISERS_EYE_ITEM, ITEM_NAIL_BOMB, ITEM_WITCHES_RING, ITEM_BLOODTHIRSTY_SHIELD, VV_ITEM_CRYOCANISTER_ITEM, VV_ITEM_EXEBLADE_ITEM, VV_ITEM_CORE_ITEM, VV_ITEM_EXT_EXHAUST_ITEM, ITEM_SANDSWEPT_AMBER_KNIFE, ITEM_SANDSWEPT_TEMPORAL_TRANSISTOR, ITEM_SANDSWEPT_SMOULDERING_DOCUMENT, ITEM_SANDSWEPT_SUN_FRAGMENT, ITEM_SANDSWEPT_BLEEDING_WITNESS, ITEM_SANDSWEPT_MILLENIUM, ITEM_SANDSWEPT_PRESERVED_ATOLL, ITEM_SANDSWEPT_SACRIFICIAL_BAND, ITEM_SANDSWEPT_CEREMONIAL_JAR, ITEM_SANDSWEPT_FESTERING_HUNGER, itembarriercrit, itemenigmatickeycard, itemextractor, itembleedcripple, EDIBLEGLUE, MILKCARTON, THUMBTACK, HOLYWATER, SOULRING, ABACUS, BLOODDICE, MAGNIFYINGGLASS, PERMAFROST, PHOTODIODE, BROKENMASK, RUSTEDTROWEL, IRONHEART, BRASSKNUCKLES, GuinsoosRageblade, Heartsteel, KrakenSlayer, MejaisSoulstealer, LiandrysAnguish, EXPEDITION_BIODUDE, EXPEDITION_NITROGEN, ITEM_HEALING_BAND, ITEM_BARRIER_BAND, ITEM_NOVA_BAND, CGMOptionSeed";

            System.Func<string, System.Collections.Generic.IEnumerable<string>> names = PhainonMod.Core.ProcItemTable.SplitNames;
            string savedItems = procItemNames.Value ?? "";
            string savedModded = procModdedItemNames.Value ?? "";
            bool itemsEdited = !PhainonMod.Core.ProcItemTable.SameNames(savedItems, defaultItems);
            bool moddedEdited = !PhainonMod.Core.ProcItemTable.ModdedItemNamesKnownDefaults.Any(d => PhainonMod.Core.ProcItemTable.SameNames(savedModded, d));
            if (!itemsEdited && !moddedEdited) return;

            var combined = names(defaultItems).Concat(names(defaultModdedItems)).Distinct(StringComparer.Ordinal).ToList();
            var wanted = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
            wanted.UnionWith(names(itemsEdited ? savedItems : defaultItems));
            if (moddedEdited)
            {
                wanted.UnionWith(names(savedModded));
                wanted.UnionWith(names(defaultModdedItems).Except(names(olderModdedItems), StringComparer.Ordinal)); // names newer than the older list stay converted
            }
            else
            {
                wanted.UnionWith(names(defaultModdedItems));
            }
            var builtIn = new System.Collections.Generic.HashSet<string>(combined, StringComparer.Ordinal);
            var added = names(itemsEdited ? savedItems : "").Concat(names(moddedEdited ? savedModded : "")).Distinct(StringComparer.Ordinal).Where(n => !builtIn.Contains(n)).ToList();
            var removed = combined.Where(n => !wanted.Contains(n)).ToList();
            string from = itemsEdited && moddedEdited ? "'Items' and 'Modded Items'" : itemsEdited ? "'Items'" : "'Modded Items'";
            Append(extraConvertedItems, added, from);
            Append(neverConvertedItems, removed, from);
            if (added.Count == 0 && removed.Count == 0) Log.Info($"Config: edited {from} converted the same items as the built-in list; nothing to move.");
        }
        private static void Append(ConfigEntry<string> entry, System.Collections.Generic.List<string> names, string from)
        {
            var have = new System.Collections.Generic.HashSet<string>(PhainonMod.Core.ProcItemTable.SplitNames(entry.Value), StringComparer.Ordinal);
            var fresh = names.Where(have.Add).ToList();
            if (fresh.Count == 0) return;
            string current = (entry.Value ?? "").Trim().TrimEnd(',', ';').TrimEnd();
            entry.Value = current.Length == 0 ? string.Join(", ", fresh) : $"{current}, {string.Join(", ", fresh)}";
            Log.Info($"Config: version 19 moved {fresh.Count} names from the edited {from} to '{entry.Definition.Key}': {string.Join(", ", fresh)}.");
        }

        // Binds a [Damage] entry with the given range; the description gets the default as a percentage, and " Read each
        // cast." unless it already says when it is read.
        private static ConfigEntry<float> BindDamage(ConfigFile config, string key, float value, AcceptableValueRange<float> range, string what)
        {
            bool readsEveryCast = !what.Contains("Read at");
            string described = what + " A multiple of his damage stat, not a percentage (2 = 200%; the default " + value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " = " + (value * 100f).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%)." + (readsEveryCast ? " Read each cast." : "");
            return config.Bind("Damage", key, value, new ConfigDescription(described, range));
        }
    }
}
