/*
 * Builds the Phainon survivor by cloning the vanilla Merc body, optionally swapping in a bundled
 * model, and then configuring its stats, skills, hitboxes, state machines and components. Create
 * is the single entry point. It reads Merc's default skill icons before CreateSkills destroys the
 * cloned skill families, so those icons can stand in for missing custom art and be handed to
 * KhaslanaForm. The skill definitions land in static fields that later steps read, such as the
 * info rows and the startup log, so the order of calls inside Create matters. Khaslana-only
 * components are added disabled and given to the swap controller, and the finished body, display
 * and survivor def are published to PhainonContent.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Modules;
using PhainonMod.SkillDefs;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Visuals;
using UnityEngine;

namespace PhainonMod.Survivors;

/// <summary>
/// Holds the names, asset keys and tuning constants for the survivor, plus the skill definitions
/// and effect that Create fills in.
/// </summary>
internal static class PhainonSurvivor
{
    internal const string BodyName = "PhainonBody";
    internal const string DisplayName = "PhainonDisplay";
    /// <summary>
    /// Name of the extra state machine added in Create, whose initial and main state are both
    /// FormIdle.
    /// </summary>
    internal const string FormMachineName = "Form";

    /// <summary>
    /// Each addressable key is paired with a legacy resource path, and the two are passed together
    /// to the Prefabs clone helpers.
    /// </summary>
    internal const string MercBodyKey = "RoR2/Base/Merc/MercBody.prefab";
    internal const string MercBodyLegacyPath = "Prefabs/CharacterBodies/MercBody";
    internal const string MercDisplayKey = "RoR2/Base/Merc/MercDisplay.prefab";
    internal const string MercDisplayLegacyPath = "Prefabs/CharacterDisplays/MercDisplay";

    /// <summary>
    /// Loaded only inside the Transformation icon loader; if it fails to load, the mystery icon is
    /// used instead.
    /// </summary>
    internal const string TransformIconKey = "RoR2/DLC4/Acolyte/texAcoNkuhanaFavorIcon.png";

    /// <summary>
    /// Custom art names passed to UiArt.IconOr or TextureOr, each paired with a vanilla sprite or a
    /// loader as the second argument.
    /// </summary>
    internal const string PortraitPng = "texPhainonPortrait";
    internal const string SlashIconPng = "texPhainonSkill_Slash";
    internal const string LetThereBeLightIconPng = "texPhainonSkill_LetThereBeLight";
    internal const string StrideIconPng = "texPhainonSkill_Stride";
    internal const string BeginningOfTheEndIconPng = "texPhainonSkill_BeginningOfTheEnd";
    internal const string TransformIconPng = "texPhainonSkill_Transformation";
    internal const string PassiveIconPng = "texPhainonSkill_Passive";
    /// <summary>
    /// Loaded through LoadEffect only when PhainonEffects yields no spawnable custom effect.
    /// </summary>
    internal const string BeginningOfTheEndEffectKey = "RoR2/Base/Vagrant/VagrantNovaExplosion.prefab";

    /// <summary>
    /// Used both as the body color and as the color passed to survivor registration.
    /// </summary>
    internal static readonly Color Gold = new(1f, 0.8f, 0.3f);

    /// <summary>
    /// Collects the five Khaslana info rows made in CreateInfoRows; the Transformation row is not
    /// added. Because it is a set, adding the same GenericSkill twice keeps one entry.
    /// </summary>
    internal static readonly HashSet<GenericSkill> khaslanaPageRows = new();

    /// <summary>
    /// Null until CreateSkills runs. The Scepter variant stays null unless AncientScepter is
    /// installed.
    /// </summary>
    internal static SkillDef slashDef;
    internal static TargetRangeSkillDef letThereBeLightDef;   
    internal static SkillDef strideDef;
    internal static SkillDef beginningOfTheEndDef, beginningOfTheEndScepterDef;
    internal static SkillDef transformDef;

    /// <summary>
    /// Stays null when no custom effect exists and the vanilla prefab is missing or lacks an
    /// EffectComponent.
    /// </summary>
    internal static GameObject beginningOfTheEndEffect;

    // Blade hitbox: thickness of the box and extra length past the grip-to-tip distance.
    internal const float BladeHitboxThickness = 0.45f;
    /// <summary>
    /// Worked example: a grip-to-tip distance of 1.2 m gives a box of 0.45 x 0.45 x 1.30 m.
    /// </summary>
    internal const float BladeHitboxMargin = 0.10f;

    // Grip-bone names per rig variant, and the bone that marks the sword tip.
    internal const string PhainonGripBone = "weapon_JNT";
    internal const string KhaslanaGripBone = "WeaponA_01_JNT";
    internal const string SwordTipAnchorName = "SwordTipAnchor";

    /// <summary>
    /// The order of steps matters: the Merc icons are read before CreateSkills replaces the
    /// families, KhaslanaForm.Create runs before the info rows read its defs, and transformDef must
    /// exist before the log at the end of the skill setup.
    /// </summary>
    internal static void Create()
    {
        var body = Prefabs.CloneVanillaBody(MercBodyKey, MercBodyLegacyPath, BodyName);
        // The result decides two later steps: whether blade hitboxes are attached and whether a
        // bundled display is tried.
        var rigApplied = PhainonModel.TryApplyBundleModel(body);

        SetupStats(body.GetComponent<CharacterBody>());

        var locator = body.GetComponent<SkillLocator>();
        // These must be read now, because CreateSkills calls CreateSkillFamilies with
        // destroyExisting and the original families are gone afterwards.
        var mercPrimaryIcon = DefaultIcon(locator.primary);
        var mercSecondaryIcon = DefaultIcon(locator.secondary);
        var mercUtilityIcon = DefaultIcon(locator.utility);
        var mercSpecialIcon = DefaultIcon(locator.special);

        // The icons are passed in slot order: primary, secondary, utility, special.
        KhaslanaForm.Create(new[] { mercPrimaryIcon, mercSecondaryIcon, mercUtilityIcon, mercSpecialIcon });

        locator.passiveSkill.enabled = true;
        locator.passiveSkill.skillNameToken = "PHAINON_PASSIVE_NAME";
        locator.passiveSkill.skillDescriptionToken = "PHAINON_PASSIVE_DESCRIPTION";
        locator.passiveSkill.keywordToken = "PHAINON_PASSIVE_KEYWORDS";
        // The existing Merc passive icon is the second argument if the Coreflame art is missing.
        locator.passiveSkill.icon = UiArt.IconOr(PassiveIconPng, locator.passiveSkill.icon, "Coreflame (passive)");

        CreateSkills(body, UiArt.IconOr(SlashIconPng, mercPrimaryIcon, "Slash"),
            UiArt.IconOr(LetThereBeLightIconPng, mercSecondaryIcon, "Let There Be Light"),
            UiArt.IconOr(StrideIconPng, mercUtilityIcon, "Stride to Deliverance"),
            UiArt.IconOr(BeginningOfTheEndIconPng, mercSpecialIcon, "Beginning of the End"));

        // The ?? operator checks for a C# null reference, so the vanilla nova effect is loaded
        // only when Spawnable returns null.
        beginningOfTheEndEffect = PhainonEffects.Spawnable(PhainonEffects.beginningOfTheEnd)
                                  ?? LoadEffect(BeginningOfTheEndEffectKey);
        // This reads transformDef.icon, which is only set once CreateSkills has run above.
        Log.Info("Special: Beginning of the End effect " + (beginningOfTheEndEffect ? beginningOfTheEndEffect.name : "missing")
                 + ", Transformation icon " + (transformDef.icon ? transformDef.icon.name : "missing"));

        // HitBoxGroups on the visible model; the blade boxes are added on the rig's own bones below.
        var model = body.GetComponent<ModelLocator>().modelTransform;
        // PhSlash is a 7 x 4 x 6 box centered 3 units forward, and PhSweep a wider 16 x 6 x 10 box
        // centered 5 units forward. Only the PhSlash group is kept, because the blade boxes are
        // added to it.
        var slashGroup = Prefabs.AddHitboxGroup(model, "PhSlash",
            new Vector3(0f, 1f, 3f), new Vector3(7f, 4f, 6f));
        Prefabs.AddHitboxGroup(model, "PhSweep", new Vector3(0f, 1.5f, 5f), new Vector3(16f, 6f, 10f));
        // The grip and tip bones exist only on the bundled rig, so the blade boxes are skipped
        // when the Merc model is kept.
        if (rigApplied)
        {
            AddSwordHitbox(model, slashGroup);
        }

        // If no Body machine is found, the clone keeps Merc's own main state and only an error is
        // logged.
        var bodyMachine = EntityStateMachine.FindByCustomName(body, "Body");
        if (bodyMachine)
        {
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(PhainonMain));
        }
        else
        {
            Log.Error("Merc clone has no 'Body' state machine; PhainonMain not set.");
        }
        Prefabs.AddStateMachine(body, FormMachineName, typeof(FormIdle), typeof(FormIdle));
        body.AddComponent<PhainonBodyBehaviour>();
        PhainonTracker.LoadIndicatorPrefab();
        body.AddComponent<PhainonTracker>();
        // Disabled here and listed in componentsToEnable below, so it runs only while the Khaslana
        // form is active.
        var khaslana = body.AddComponent<KhaslanaBodyBehaviour>();
        khaslana.enabled = false;

        // Khaslana components start disabled; the swap controller enables them with the form.
        var swapController = body.AddComponent<KhaslanaSwapController>();
        // SwordSheath is added enabled and is not given to the swap controller.
        body.AddComponent<SwordSheath>();
        var flight = body.AddComponent<KhaslanaFlight>();
        flight.enabled = false;
        var brace = body.AddComponent<KhaslanaBrace>();
        brace.enabled = false;
        // Logs whatever CreateHurtbox returns for this body.
        Log.Info("Brace: " + KhaslanaBrace.CreateHurtbox(body));
        var hover = body.AddComponent<KhaslanaHoverVisual>();
        hover.enabled = false;
        var ambience = body.AddComponent<KhaslanaAmbience>();
        ambience.enabled = false;
        // The swap controller enables these four components together when the form is entered.
        swapController.componentsToEnable = new MonoBehaviour[] { khaslana, flight, hover, ambience };

        PhainonSounds.ApplyDeathSound(body);
        LogFlightDefaults(body);

        // A bundled display is tried only when the bundled body model was applied. A null result
        // from TryCreateDisplay, or a skipped attempt, falls through to cloning Merc's display.
        var display = rigApplied ? PhainonModel.TryCreateDisplay(body) : null;
        if (!display)
        {
            display = Prefabs.CloneDisplay(MercDisplayKey, MercDisplayLegacyPath, DisplayName);
        }
        var survivorDef = Prefabs.RegisterNewSurvivor(body, display, Gold, 100f);

        PhainonContent.bodyPrefab = body;
        PhainonContent.displayPrefab = display;
        PhainonContent.survivorDef = survivorDef;

        // The body index is not known while the prefab is being built, so its resolution is
        // deferred.
        PhainonContent.ResolveBodyIndexWhenAvailable();

        Log.Info("Visuals: swing effect " + (FormVisuals.Phainon.slashSwingEffect ? "ok" : "missing") +
                 ", hit effect " + (FormVisuals.Phainon.slashHitEffect ? "ok" : "missing"));
        PlaceholderVisuals.DumpBody(body);
    }

    /// <summary>
    /// Logs the prefab's flight-related defaults. A missing CharacterBody or CharacterMotor is
    /// written as placeholder text rather than causing an error.
    /// </summary>
    private static void LogFlightDefaults(GameObject body)
    {
        var cb = body.GetComponent<CharacterBody>();
        var motor = body.GetComponent<CharacterMotor>();
        Log.Info("Flight: prefab isFlier " + (cb ? cb.isFlier.ToString() : "<no body>")
                 + ", airControl " + (motor ? motor.airControl.ToString("0.###") : "<no motor>")
                 + ", alwaysAim " + (cb ? cb.alwaysAim.ToString() : "-"));
    }

    // Adds the bone-bound blade box for each visible sword (PhainonRig always; KhaslanaRig
    // when present). A rig missing its bones keeps PhSlash unchanged.
    private static void AddSwordHitbox(Transform model, HitBoxGroup slashGroup)
    {
        // The Phainon rig is always attempted, while the Khaslana rig is attempted only when
        // HasKhaslanaRig reports it.
        AddRigBladeHitbox(model, slashGroup, "PhainonRig", PhainonGripBone, "PhainonSwordHitbox");
        if (PhainonModel.HasKhaslanaRig)
        {
            AddRigBladeHitbox(model, slashGroup, "KhaslanaRig", KhaslanaGripBone, "KhaslanaSwordHitbox");
        }
    }

    /// <summary>
    /// Sizes a blade box from the distance between the grip bone and the tip anchor in the prefab's
    /// pose. The rig is looked up only as a direct child of the model, while the bones are searched
    /// at any depth below it.
    /// </summary>
    private static void AddRigBladeHitbox(Transform model, HitBoxGroup slashGroup,
        string rigName, string gripBone, string boxName)
    {
        var rig = model.Find(rigName);
        var grip = Prefabs.FindDeep(rig, gripBone);
        var tip = Prefabs.FindDeep(rig, SwordTipAnchorName);
        // Each missing piece is named in the warning, and the group is left with the members it
        // already had.
        if (!rig || !grip || !tip)
        {
            Log.Warning("Hitbox: " + boxName + " not added: "
                        + (rig ? "" : "no '" + rigName + "' child; ")
                        + (grip ? "" : "no '" + gripBone + "'; ")
                        + (tip ? "" : "no 'SwordTipAnchor'; ")
                        + $"PhSlash keeps {slashGroup.hitBoxes.Length} member(s)");
            return;
        }

        // World-space length in the prefab pose. For example, a grip at z=0 and a tip at z=1.5
        // give 1.5, so the box is 0.45 x 0.45 x 1.6 m.
        var distance = Vector3.Distance(grip.position, tip.position);
        var size = new Vector3(BladeHitboxThickness, BladeHitboxThickness,
            distance + BladeHitboxMargin);
        var box = Prefabs.AddBladeHitbox(slashGroup, grip, tip, boxName, size);
        // A null box is reported as a zero-length blade, meaning the grip and the tip coincide.
        if (!box)
        {
            Log.Warning("Hitbox: " + boxName + " not added: zero-length blade ("
                        + gripBone + " -> SwordTipAnchor) on '" + rigName + "'");
            return;
        }
        Log.Info($"Hitbox: {boxName} under {rigName}/{grip.name} -> {tip.parent.name}/{tip.name}, "
                 + $"blade {distance:0.###} m (prefab pose), box {size.z:0.##} x {size.x:0.##} x {size.y:0.##} m, "
                 + $"localPos {box.transform.localPosition}, localScale {box.transform.localScale}; "
                 + $"PhSlash members {slashGroup.hitBoxes.Length}");
    }

    /// <summary>
    /// Base values come from config, and level growth is derived from them. Armor, attack speed and
    /// crit get no per-level growth.
    /// </summary>
    private static void SetupStats(CharacterBody body)
    {
        body.baseNameToken = "PHAINON_BODY_NAME";
        body.subtitleNameToken = "PHAINON_BODY_SUBTITLE";
        body.bodyColor = Gold;

        body.baseMaxHealth = Config.baseHealth.Value;
        // For example, a base health of 110 gives 33 health per level; a base of 115 gives 34.5,
        // which rounds to 34.
        body.levelMaxHealth = Mathf.Round(body.baseMaxHealth * 0.3f);
        body.baseRegen = Config.baseRegen.Value;
        // Regen and damage grow by a fifth of their base each level; for example, a base damage of
        // 12 grows by 2.4 per level.
        body.levelRegen = body.baseRegen * 0.2f;
        body.baseDamage = Config.baseDamage.Value;
        body.levelDamage = body.baseDamage * 0.2f;
        body.baseArmor = Config.baseArmor.Value;
        body.levelArmor = 0f;
        body.baseMoveSpeed = Config.baseMoveSpeed.Value;
        body.baseAttackSpeed = 1f;
        body.levelAttackSpeed = 0f;
        body.baseCrit = 1f;
        body.levelCrit = 0f;
        body.baseJumpCount = 1;

        // Falls back to the portrait the Merc clone already has.
        body.portraitIcon = UiArt.TextureOr(PortraitPng, body.portraitIcon, "portrait (Phainon)");
    }

    private static void CreateSkills(GameObject body, Sprite slashIcon, Sprite secondaryIcon,
        Sprite utilityIcon, Sprite specialIcon)
    {
        // Replaces Merc's skill families. This is why the Merc icons were captured in Create
        // beforehand.
        Skills.CreateSkillFamilies(body, destroyExisting: true);

        // Primary
        slashDef = Skills.CreatePrimarySkillDef(
            "PhainonSlash",
            new SerializableEntityStateType(typeof(Slash)),
            "PHAINON_PRIMARY_SLASH_NAME",
            "PHAINON_PRIMARY_SLASH_DESCRIPTION",
            slashIcon,
            "Weapon",
            false);

        // Secondary
        letThereBeLightDef = Skills.CreateSkillDef<TargetRangeSkillDef>(new SkillDefInfo
        {
            skillName                  = "PhainonLetThereBeLight",
            skillNameToken             = "PHAINON_SECONDARY_LIGHT_NAME",
            skillDescriptionToken      = "PHAINON_SECONDARY_LIGHT_DESCRIPTION",
            
            keywordTokens              = new[] { "PHAINON_KEYWORD_COREFLAME" },
            skillIcon                  = secondaryIcon,
            activationState            = new SerializableEntityStateType(typeof(LetThereBeLight)),
            activationStateMachineName = "Weapon",
            interruptPriority          = InterruptPriority.Skill,
            baseRechargeInterval       = Config.letThereBeLightCooldown.Value,
            baseMaxStock               = 1,
            requiredStock              = 1,
            stockToConsume             = 1,
            cancelSprintingOnActivation = true
        });
        // Stores the config entry itself rather than its Value, while the cooldowns above copy
        // Value once at creation.
        letThereBeLightDef.maxRangeEntry = Config.letThereBeLightMaxRange;

        // Utility
        strideDef = Skills.CreateSkillDef(new SkillDefInfo
        {
            skillName                   = "PhainonStrideToDeliverance",
            skillNameToken              = "PHAINON_UTILITY_STRIDE_NAME",
            skillDescriptionToken       = "PHAINON_UTILITY_STRIDE_DESCRIPTION",
            
            keywordTokens               = new[] { "KEYWORD_AGILE" },
            skillIcon                   = utilityIcon,
            activationState             = new SerializableEntityStateType(typeof(StrideToDeliverance)),
            activationStateMachineName  = "Body",
            interruptPriority           = InterruptPriority.PrioritySkill,
            baseRechargeInterval        = Config.strideCooldown.Value,
            baseMaxStock                = 1,
            requiredStock               = 1,
            stockToConsume              = 1,
            isCombatSkill               = false,
            cancelSprintingOnActivation = false,
            canceledFromSprinting       = false
        });

        // Special, with a separate Scepter variant when AncientScepter is installed.
        beginningOfTheEndDef = Skills.CreateSkillDef<BeginningOfTheEndSkillDef>(new SkillDefInfo
        {
            skillName                   = "PhainonBeginningOfTheEnd",
            skillNameToken              = "PHAINON_SPECIAL_BEGINNING_NAME",
            skillDescriptionToken       = "PHAINON_SPECIAL_BEGINNING_DESCRIPTION",
            
            skillIcon                   = specialIcon,
            activationState             = new SerializableEntityStateType(typeof(BeginningOfTheEnd)),
            activationStateMachineName  = "Weapon",
            interruptPriority           = InterruptPriority.PrioritySkill,
            baseRechargeInterval        = Config.beginningOfTheEndCooldown.Value,
            baseMaxStock                = 1,
            requiredStock               = 0,
            stockToConsume              = 0,
            cancelSprintingOnActivation = true,
            mustKeyPress                = true
        });
        // The Scepter variant matches the base special except for its name and tokens. It is not
        // placed in any family here.
        if (AncientScepterCompat.Installed)
        {
            beginningOfTheEndScepterDef = Skills.CreateSkillDef<BeginningOfTheEndSkillDef>(new SkillDefInfo
            {
                skillName                   = "PhainonBeginningOfTheEndScepter",
                skillNameToken              = "PHAINON_SPECIAL_BEGINNING_SCEPTER_NAME",
                skillDescriptionToken       = "PHAINON_SPECIAL_BEGINNING_SCEPTER_DESCRIPTION",
                
                skillIcon                   = specialIcon,
                activationState             = new SerializableEntityStateType(typeof(BeginningOfTheEnd)),
                activationStateMachineName  = "Weapon",
                interruptPriority           = InterruptPriority.PrioritySkill,
                baseRechargeInterval        = Config.beginningOfTheEndCooldown.Value,
                baseMaxStock                = 1,
                requiredStock               = 0,
                stockToConsume              = 0,
                cancelSprintingOnActivation = true,
                mustKeyPress                = true
            });
        }

        // Transformation: the DLC4 Acolyte icon, or the mystery icon when that path is missing.
        var transformIcon = UiArt.IconOr(TransformIconPng, () =>
        {
            // This loader runs inside UiArt.IconOr and tries the DLC4 key before the mystery icon.
            var rawTransformIcon = Asset.Load<Sprite>(TransformIconKey);
            if (!rawTransformIcon)
            {
                Log.Warning("Special: Transformation icon '" + TransformIconKey + "' missing, " +
                            "using the mystery icon.");
                rawTransformIcon = Asset.Load<Sprite>(
                    "RoR2/Base/Common/MiscIcons/texMysteryIcon.png");
            }
            return rawTransformIcon;
        }, "Transformation");
        
        // Within this file, transformDef is used only by the Transformation info row and the
        // startup log; it is not put into a skill slot here. The recharge is fixed at 1 second
        // rather than read from config.
        transformDef = Skills.CreateSkillDef(new SkillDefInfo
        {
            skillName                   = "PhainonTransformIntoKhaslana",
            skillNameToken              = "PHAINON_SPECIAL_TRANSFORM_NAME",
            skillDescriptionToken       = "PHAINON_SPECIAL_TRANSFORM_DESCRIPTION",
            
            keywordTokens               = new[]
            {
                "PHAINON_KEYWORD_KHASLANA",
                "PHAINON_KEYWORD_COREFLAME",
                "PHAINON_KEYWORD_SCOURGE"
            },
            skillIcon                   = transformIcon,
            activationState             = new SerializableEntityStateType(typeof(TransformIntoKhaslana)),
            activationStateMachineName  = "Weapon",
            interruptPriority           = InterruptPriority.PrioritySkill,
            baseRechargeInterval        = 1f,
            baseMaxStock                = 1,
            requiredStock               = 1,
            stockToConsume              = 1,
            cancelSprintingOnActivation = true,
            mustKeyPress                = true
        });

        var locator = body.GetComponent<SkillLocator>();
        // The primary is added to its family, while the other three slots are each set to a single
        // variant.
        Skills.AddSkillToFamily(locator.primary.skillFamily, slashDef);
        Skills.SetSingleVariant(locator.secondary.skillFamily, letThereBeLightDef);
        Skills.SetSingleVariant(locator.utility.skillFamily, strideDef);
        Skills.SetSingleVariant(locator.special.skillFamily, beginningOfTheEndDef);

        // This runs last, because the rows wrap transformDef and the KhaslanaForm defs, which must
        // already exist.
        CreateInfoRows(body);
    }

    /// Creates the lobby-only info rows on the body: the Transformation row, and the
    /// Khaslana rows collected in khaslanaPageRows.
    private static void CreateInfoRows(GameObject body)
    {
        Skills.CreateInfoRow(body, "InfoTransformation",
            Skills.CreateInfoSkillDef("PhainonInfoTransformation",
                transformDef));

        // The icon is chosen through a fallback chain: the Khaslana passive art, then the Khaslana
        // portrait art, then the KhaslanaEternal buff's icon, and null if that buff is not loaded.
        var khaslanaIcon = UiArt.IconOr("texKhaslanaSkill_Passive", () =>
            UiArt.IconOr("texKhaslanaPortrait", () =>
                PhainonBuffs.KhaslanaEternal ? PhainonBuffs.KhaslanaEternal.iconSprite : null,
                "Khaslana (lobby row, portrait fallback)"),
            "Khaslana (lobby row)");

        // This row has no backing skill def, so its name, description, icon and keywords are
        // passed in explicitly.
        khaslanaPageRows.Add(Skills.CreateInfoRow(body, "InfoKhaslana",
            Skills.CreateInfoSkillDef("PhainonInfoKhaslana", null,
                "PHAINON_INFO_KHASLANA_NAME", "PHAINON_KHASLANA_BODY_DESCRIPTION", khaslanaIcon,
                new[] { "PHAINON_KEYWORD_KHASLANA", "PHAINON_KEYWORD_FINAL_HIT", "PHAINON_KEYWORD_EIDOLON" })));
        khaslanaPageRows.Add(Skills.CreateInfoRow(body, "InfoBloodthorn",
            Skills.CreateInfoSkillDef("PhainonInfoBloodthornFerry",
                KhaslanaForm.bloodthornFerry)));
        khaslanaPageRows.Add(Skills.CreateInfoRow(body, "InfoSoulscorch",
            Skills.CreateInfoSkillDef("PhainonInfoSoulscorchEdict",
                KhaslanaForm.soulscorchEdict)));
        khaslanaPageRows.Add(Skills.CreateInfoRow(body, "InfoFlares",
            Skills.CreateInfoSkillDef("PhainonInfoFlaresOfTheBurningSun",
                KhaslanaForm.flaresOfTheBurningSun)));
        khaslanaPageRows.Add(Skills.CreateInfoRow(body, "InfoStardeath",
            Skills.CreateInfoSkillDef("PhainonInfoStardeathVerdict",
                KhaslanaForm.stardeathVerdict)));

        // The count includes every GenericSkill on the body: the four slots, the Transformation
        // row and the five Khaslana rows.
        Log.Info("Lobby: " + body.GetComponents<GenericSkill>().Length + " GenericSkills on "
                 + body.name + " (4 slots + 6 info rows, "
                 + "Skills tab only)");
    }

    /// <summary>
    /// A loaded prefab without an EffectComponent is rejected with null. A failed load returns
    /// whatever Asset.Load gave back.
    /// </summary>
    private static GameObject LoadEffect(string key)
    {
        var effect = Asset.Load<GameObject>(key);
        if (effect && !effect.GetComponent<EffectComponent>())
        {
            Log.Warning("Effect '" + key + "' has no EffectComponent; not used.");
            return null;
        }
        return effect;
    }

    /// <summary>
    /// Returns null, with a warning, when the slot or its family is missing, the family has no
    /// variants, or no default def is set.
    /// </summary>
    private static Sprite DefaultIcon(GenericSkill skill)
    {
        var family = skill ? skill.skillFamily : null;
        if (family && family.variants != null && family.variants.Length > 0 && family.defaultSkillDef)
        {
            return family.defaultSkillDef.icon;
        }
        Log.Warning("Could not read Merc's " + (skill ? skill.skillName : "<missing>") + " skill icon.");
        return null;
    }
}
