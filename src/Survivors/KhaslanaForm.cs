/*
 * Builds the transformed form's skill definitions and resolves its visual assets, storing
 * everything in static fields that other code reads. Create must run before those fields are used.
 * It makes four skill defs, plus a scepter variant only when the scepter compat reports installed.
 * It then loads the overlay, the flash materials and the effect prefabs, generally preferring the
 * mod's own effects and falling back to game asset keys. ForSlot maps a skill slot index to the
 * matching def. Effect prefabs go through CheckEffect, so a prefab without an EffectComponent
 * becomes null and the next fallback is tried.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.Survivors
{
    internal static class KhaslanaForm
    {
        internal const string OverlayMaterialKey = "RoR2/Base/Common/matImmune.mat";
        internal const string SpawnEffectKey = "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab";
        internal const string FinalHitEffectKey = "RoR2/Base/Brother/BrotherSlamImpact.prefab";
        internal const string FinalHitFallbackEffectKey = "RoR2/Base/Common/VFX/OmniExplosionVFX.prefab";
        internal const string FlaresBlinkEffectKey = "RoR2/Base/Huntress/HuntressBlinkEffect.prefab";
        internal const string FlaresBlinkFallbackEffectKey = "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab";
        internal const string FlashBrightMaterialKey = "RoR2/Base/Huntress/matHuntressFlashBright.mat";
        /// <summary>
        /// The Legacy strings are passed as the second argument to Modules.Asset.Load, beside the
        /// matching key, for the flash materials only.
        /// </summary>
        internal const string FlashBrightMaterialLegacy = "Materials/matHuntressFlashBright";
        internal const string FlashExpandedMaterialKey = "RoR2/Base/Huntress/matHuntressFlashExpanded.mat";
        internal const string FlashExpandedMaterialLegacy = "Materials/matHuntressFlashExpanded";
        internal const string MeteorStormKey = "RoR2/Base/Meteor/MeteorStorm.prefab";
        internal const string MeteorWarningFallbackKey = "RoR2/Base/Meteor/MeteorStrikePredictionEffect.prefab";
        internal const string MeteorImpactFallbackKey = "RoR2/Base/Meteor/MeteorStrikeImpact.prefab";
        internal const string GiantImpactKey = "RoR2/Base/Captain/CaptainAirstrikeAltImpact.prefab";
        /// <summary>
        /// This is the starting value of meteorRadius. It is replaced only when the meteor storm
        /// template reports a positive blastRadius.
        /// </summary>
        internal const float FallbackMeteorRadius = 8;
        /// <summary>
        /// This scale applies only when the giant impact key fails to load and the meteor impact
        /// prefab stands in for it.
        /// </summary>
        internal const float GiantImpactFallbackScale = 3;
        internal const float ModelScale = 1.15f;
        /// <summary>
        /// These texture names go to Modules.UiArt.TextureOr or IconOr, each with a slot icon or
        /// null as the fallback.
        /// </summary>
        internal const string PortraitPng = "texKhaslanaPortrait";
        internal const string BloodthornIconPng = "texKhaslanaSkill_Bloodthorn";
        internal const string SoulscorchIconPng = "texKhaslanaSkill_Soulscorch";
        internal const string FlaresIconPng = "texKhaslanaSkill_Flares";
        internal const string StardeathIconPng = "texKhaslanaSkill_Stardeath";
        internal const string FateIconPng = "texKhaslanaSkill_Passive";
        internal const string StardeathRoundIconPng = "texKhaslanaSkill_Stardeath_Round";

        /// <summary>
        /// All of these stay null until Create runs.
        /// </summary>
        internal static Texture portraitIcon;
        internal static SkillDef bloodthornFerry;
        internal static SkillDef soulscorchEdict;
        internal static SkillDef flaresOfTheBurningSun;
        internal static SkillDef stardeathVerdict;
        /// <summary>
        /// This stays null unless AncientScepterCompat.Installed was true during Create; ForSlot
        /// checks it before returning it.
        /// </summary>
        internal static SkillDef stardeathVerdictScepter;

        internal static Material overlayMaterial;
        internal static GameObject spawnEffect;
        internal static GameObject finalHitEffect;
        internal static GameObject flaresBlinkEffect;
        internal static Material flashBrightMaterial;
        internal static Material flashExpandedMaterial;
        internal static GameObject meteorWarningEffect;
        internal static GameObject meteorTravelEffect;
        /// <summary>
        /// This stays 0 when the meteor storm template or its controller is missing.
        /// </summary>
        internal static float meteorTravelDuration;
        internal static GameObject meteorImpactEffect;
        internal static GameObject giantImpactEffect;
        internal static float meteorRadius = FallbackMeteorRadius;
        /// <summary>
        /// LoadStardeathEffects resets this to 1 and then sets it to 3 or 1.6 depending on which
        /// giant impact prefab wins.
        /// </summary>
        internal static float giantImpactScale = 1;

        /// <summary>
        /// slotIcons holds per-slot fallback icons and may be null; Icon() handles short or null
        /// arrays.
        /// </summary>
        internal static void Create(Sprite[] slotIcons)
        {
            portraitIcon = Modules.UiArt.TextureOr(PortraitPng, null, "portrait (Khaslana)");
            bloodthornFerry = Modules.Skills.CreatePrimarySkillDef("KhaslanaBloodthornFerry",
                new EntityStates.SerializableEntityStateType(typeof(SkillStates.Khaslana.BloodthornFerry)),
                "PHAINON_KHASLANA_PRIMARY_BLOODTHORN_NAME", "PHAINON_KHASLANA_PRIMARY_BLOODTHORN_DESCRIPTION",
                Modules.UiArt.IconOr(BloodthornIconPng, Icon(slotIcons, 0), "Bloodthorn Ferry"),
                "Weapon", false, "PHAINON_KEYWORD_SCOURGE");
            // This one config value drives four settings below: the keywords, the activation
            // state, mustKeyPress and beginSkillCooldownOnSkillEnd.
            bool legacySoulscorch = Modules.Config.legacySoulscorch.Value;
            // In brace mode the key must be freshly pressed and the cooldown starts when the skill
            // ends. In legacy mode both flags are false.
            soulscorchEdict = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KhaslanaSoulscorchEdict",
                skillNameToken = "PHAINON_KHASLANA_SECONDARY_SOULSCORCH_NAME",
                skillDescriptionToken = "PHAINON_KHASLANA_SECONDARY_SOULSCORCH_DESCRIPTION",
                // Legacy mode casts the slam on the M2 key itself: no Brace keyword.
                keywordTokens = legacySoulscorch
                    ? new[] { "PHAINON_KEYWORD_SCOURGE" }
                    : new[] { "PHAINON_KEYWORD_SCOURGE", "PHAINON_KEYWORD_BRACE" },
                skillIcon = Modules.UiArt.IconOr(SoulscorchIconPng, Icon(slotIcons, 1), "Soulscorch Edict"),
                activationState = new EntityStates.SerializableEntityStateType(legacySoulscorch
                    ? typeof(SkillStates.Khaslana.SoulscorchEdict)
                    : typeof(SkillStates.Khaslana.SoulscorchBrace)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.Skill,
                baseRechargeInterval = Modules.Config.soulscorchCooldown.Value,
                cancelSprintingOnActivation = true,
                mustKeyPress = !legacySoulscorch,
                beginSkillCooldownOnSkillEnd = !legacySoulscorch,
            });
            Log.Info(legacySoulscorch
                ? "Soulscorch Edict: legacy mode (M2 casts the slam directly)."
                : "Soulscorch Edict: brace mode (hold M2 to brace, release to slam).");
            // Flares runs on the Body state machine as a non-combat skill that neither cancels
            // sprint nor is canceled by it, matching its Agile keyword.
            flaresOfTheBurningSun = Modules.Skills.CreateSkillDef<SkillDefs.BraceBlockedSkillDef>(new Modules.SkillDefInfo
            {
                skillName = "KhaslanaFlaresOfTheBurningSun",
                skillNameToken = "PHAINON_KHASLANA_UTILITY_FLARES_NAME",
                skillDescriptionToken = "PHAINON_KHASLANA_UTILITY_FLARES_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_AGILE" },
                skillIcon = Modules.UiArt.IconOr(FlaresIconPng, Icon(slotIcons, 2), "Flares of the Burning Sun"),
                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.Khaslana.FlaresOfTheBurningSun)),
                activationStateMachineName = "Body",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                baseRechargeInterval = Modules.Config.flaresCooldown.Value,
                isCombatSkill = false,
                cancelSprintingOnActivation = false,
                canceledFromSprinting = false
            });
            // The round icon is tried first. The lambda supplies the next fallback, which is the
            // square icon and then slot icon 3.
            Sprite stardeathIcon = Modules.UiArt.IconOr(StardeathRoundIconPng,
                () => Modules.UiArt.IconOr(StardeathIconPng, Icon(slotIcons, 3), "Stardeath Verdict (square)"),
                "Stardeath Verdict");
            // The normal and scepter versions share StardeathInfo, so they differ only in skill
            // name and token.
            stardeathVerdict = Modules.Skills.CreateSkillDef<SkillDefs.ScourgeSkillDef>(StardeathInfo(
                "KhaslanaStardeathVerdict", "PHAINON_KHASLANA_SPECIAL_STARDEATH", stardeathIcon,
                "PHAINON_KEYWORD_SCOURGE"));
            if (Modules.AncientScepterCompat.Installed)
            {
                stardeathVerdictScepter = Modules.Skills.CreateSkillDef<SkillDefs.ScourgeSkillDef>(StardeathInfo(
                    "KhaslanaStardeathVerdictScepter", "PHAINON_KHASLANA_SPECIAL_STARDEATH_SCEPTER", stardeathIcon,
                    "PHAINON_KEYWORD_SCOURGE"));
            }

            overlayMaterial = Modules.Asset.Load<Material>(OverlayMaterialKey, null);
            // Spawnable returns the mod's transform flash or null; on null, the game's quick
            // explosion is loaded instead.
            spawnEffect = Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.transformFlash)
                          ?? LoadEffect(SpawnEffectKey);
            finalHitEffect = LoadEffect(FinalHitEffectKey);
            // The Unity bool check treats both null and destroyed objects as missing, so a
            // rejected or unloaded slam impact falls to the full explosion.
            if (!finalHitEffect) finalHitEffect = LoadEffect(FinalHitFallbackEffectKey);
            flaresBlinkEffect = Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.flaresBlink)
                                ?? LoadEffect(FlaresBlinkEffectKey);
            // This is a third try, after the mod's blink and the Huntress blink effect both came
            // up missing.
            if (!flaresBlinkEffect) flaresBlinkEffect = LoadEffect(FlaresBlinkFallbackEffectKey);
            // Each flash material is tinted gold by GoldFlash when effects are enabled.
            flashBrightMaterial = GoldFlash(Modules.Asset.Load<Material>(FlashBrightMaterialKey, FlashBrightMaterialLegacy));
            flashExpandedMaterial = GoldFlash(Modules.Asset.Load<Material>(FlashExpandedMaterialKey, FlashExpandedMaterialLegacy));
            LoadStardeathEffects();
            Log.Info($"Khaslana visuals: overlay {(overlayMaterial ? "ok" : "missing")}, " +
                     $"spawn effect {(spawnEffect ? spawnEffect.name : "missing")}, " +
                     $"final hit effect {(finalHitEffect ? finalHitEffect.name : "missing")}, " +
                     $"flares blink effect {(flaresBlinkEffect ? flaresBlinkEffect.name : "missing")}, " +
                     $"flash overlays {(flashBrightMaterial ? "ok" : "missing")}/{(flashExpandedMaterial ? "ok" : "missing")}");
        }

        /// <summary>
        /// Stock rules: up to 7 stocks, none regained over time (interval and rechargeStock are 0),
        /// and 4 are required to activate. Activation itself consumes none. For example, at 4 stock
        /// the skill can start, but at 3 it cannot. Stock never exceeds 7, and assigning the skill
        /// does not refill it.
        /// </summary>
        private static Modules.SkillDefInfo StardeathInfo(string skillName, string token, Sprite icon, params string[] keywords)
        {
            return new Modules.SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = $"{token}_NAME",
                skillDescriptionToken = $"{token}_DESCRIPTION",
                keywordTokens = keywords,
                skillIcon = icon,
                activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.Khaslana.StardeathVerdict)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                baseRechargeInterval = 0f,
                baseMaxStock = 7,
                rechargeStock = 0,
                requiredStock = 4,
                stockToConsume = 0,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
            };
        }

        /// <summary>
        /// Slots 0 to 2 map directly. Any other value, including negative numbers or 3 and above,
        /// returns Stardeath.
        /// </summary>
        internal static SkillDef ForSlot(int slot, bool scepter)
        {
            switch (slot)
            {
                case 0: return bloodthornFerry;
                case 1: return soulscorchEdict;
                case 2: return flaresOfTheBurningSun;
                // The scepter def is returned only when scepter is true and that def exists;
                // otherwise the normal Stardeath def is used.
                default: return scepter && stardeathVerdictScepter ? stardeathVerdictScepter : stardeathVerdict;
            }
        }

        /// <summary>
        /// The vanilla picks are made first and the mod's own effects override them afterwards, so
        /// every vanilla result remains the fallback.
        /// </summary>
        private static void LoadStardeathEffects()
        {
            // Walk the template prefab's MeteorStormController instead of trusting keys alone.
            GameObject template = Modules.Asset.Load<GameObject>(MeteorStormKey);
            // GetComponent is skipped when the template failed to load, so a missing prefab also
            // reaches the warning branch.
            MeteorStormController controller = template ? template.GetComponent<MeteorStormController>() : null;
            if (controller)
            {
                meteorWarningEffect = CheckEffect(controller.warningEffectPrefab, "MeteorStorm warningEffectPrefab");
                meteorTravelEffect = CheckEffect(controller.travelEffectPrefab, "MeteorStorm travelEffectPrefab");
                meteorTravelDuration = controller.travelEffectDuration;
                meteorImpactEffect = CheckEffect(controller.impactEffectPrefab, "MeteorStorm impactEffectPrefab");
                // A zero or negative blastRadius keeps the previous radius, which starts at 8.
                if (controller.blastRadius > 0) meteorRadius = controller.blastRadius;
            }
            else
            {
                // The travel effect has no fallback key, so it stays null on this path.
                Log.Warning($"Stardeath: '{MeteorStormKey}' {(template ? "has no MeteorStormController" : "did not load")}; fallback keys, no travel effect.");
            }
            // This also catches controller prefabs that CheckEffect rejected, not only a missing
            // controller.
            if (!meteorWarningEffect) meteorWarningEffect = LoadEffect(MeteorWarningFallbackKey);
            if (!meteorImpactEffect) meteorImpactEffect = LoadEffect(MeteorImpactFallbackKey);

            // The finale impact is the giant airstrike explosion; a miss falls back to
            // the meteor impact upscaled.
            giantImpactEffect = LoadEffect(GiantImpactKey);
            // The scale is reset here so that a value left by an earlier call does not carry over.
            giantImpactScale = 1;
            // If both the airstrike impact and the meteor impact are missing, the giant impact
            // stays null at scale 1.
            if (!giantImpactEffect && meteorImpactEffect)
            {
                giantImpactEffect = meteorImpactEffect;
                giantImpactScale = GiantImpactFallbackScale;
            }

            // The mod's own Stardeath art replaces the borrowed vanilla effects; the
            // vanilla picks above stay as the fallback.
            meteorWarningEffect = Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.meteorWarning) ?? meteorWarningEffect;
            meteorTravelEffect = Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.meteorTravel) ?? meteorTravelEffect;
            meteorImpactEffect = Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.meteorImpact) ?? meteorImpactEffect;
            // The mod's giant impact, when spawnable, replaces either vanilla choice and always
            // uses scale 1.6.
            if (Visuals.PhainonEffects.Spawnable(Visuals.PhainonEffects.giantImpact))
            {
                giantImpactEffect = Visuals.PhainonEffects.giantImpact;
                giantImpactScale = 1.6f;
            }

            // The scale is appended only when it differs from 1.
            Log.Info($"Stardeath visuals: warning {NameOf(meteorWarningEffect)}, travel {NameOf(meteorTravelEffect)} " +
                     $"({meteorTravelDuration:0.##} s), impact {NameOf(meteorImpactEffect)}, radius {meteorRadius:0.##}, " +
                     $"giant impact {NameOf(giantImpactEffect)}{(giantImpactScale != 1 ? $" (scale {giantImpactScale:0.#})" : "")}");
        }

        private static string NameOf(GameObject prefab)
        {
            return prefab ? prefab.name : "missing";
        }

        /// <summary>
        /// The input is returned unchanged when it is missing or the mod's effects are disabled.
        /// Otherwise TintedCopy builds a gold-tinted material and fills the list with the
        /// properties it tinted. An empty list is logged as the material staying blue.
        /// </summary>
        private static Material GoldFlash(Material material)
        {
            if (!material || !Visuals.PhainonEffects.Enabled) return material;
            var tinted = new System.Collections.Generic.List<string>();
            Material gold = Visuals.PhainonEffects.TintedCopy(material, Visuals.PhainonEffects.PhainonPalette, tinted, false);
            Log.Info($"Khaslana visuals: {material.name} ({(material.shader ? material.shader.name : "no shader")}) gold: {(tinted.Count > 0 ? string.Join(",", tinted) : "no tint property, kept blue")}");
            return gold;
        }

        /// <summary>
        /// A key that fails to load yields null and passes through CheckEffect as null.
        /// </summary>
        private static GameObject LoadEffect(string key)
        {
            return CheckEffect(Modules.Asset.Load<GameObject>(key), key);
        }

        private static GameObject CheckEffect(GameObject prefab, string label)
        {
            // A null prefab falls through as null. A loaded prefab without an EffectComponent is
            // rejected so that callers move on to their fallback.
            if (prefab && !prefab.GetComponent<EffectComponent>())
            {
                Log.Warning($"Effect '{label}' has no EffectComponent; not used.");
                return null;
            }
            return prefab;
        }

        /// <summary>
        /// Example: with three icons, slot 3 is out of range and returns icons[0]. If icons[1] is
        /// null, slot 1 also returns icons[0]. A null or empty array returns null, and icons[0]
        /// itself may be null.
        /// </summary>
        private static Sprite Icon(Sprite[] icons, int slot)
        {
            if (icons != null && slot < icons.Length && icons[slot]) return icons[slot];
            return icons != null && icons.Length > 0 ? icons[0] : null;
        }
    }
}
