/*
 * Replaces the placeholder model on a cloned survivor body with an instance of a bundle prefab,
 * but only after checking that the instance has a ChildLocator, an Animator on a rig child, a
 * collider-backed main hurtbox entry and the first body renderer. TryApplyBundleModel checks the
 * config and the bundle, then calls Apply. Apply swaps the ModelLocator over to the union,
 * destroys the old model and nulls references left dangling, then wires renderers, hurtbox, aim,
 * footsteps, skin, aim anchors and cloth, and finally probes the animator contract. Apply writes
 * static state (Applied, HasKhaslanaRig, the prop flags, defaultSkin and the probe sets) that is
 * read later. TryCreateDisplay returns null unless Applied is set, and every Probe* query returns
 * null until the contract check has run, so TryApplyBundleModel must run first.
 */
using PhainonMod.Modules;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhainonMod.Survivors {
    // Sets up the mdlPhainonUnion bundle prefab as the body model: the union
    // prefab is instantiated under the Merc body's model-base transform (the
    // Merc model is destroyed), the ChildLocator/HurtBoxGroup/Animator/
    // AimAnimator/CharacterDirection/ModelSkinController/CharacterModel wiring
    // a survivor model needs is built on the union root, and the aim anchors
    // (AimOrigin/CameraPivot) are placed from the rig heights.
    // If the bundle prefab is missing, incomplete or unloaded, the body keeps
    // the Merc placeholder model instead of shipping a half-wired model.
    internal static class PhainonModel {
        /// <summary>
        /// Both the bundle asset name and the name given to the instance; the catch in
        /// TryApplyBundleModel compares the model transform's name with it to tell whether the swap
        /// had already happened.
        /// </summary>
        internal const string UnionPrefabName = "mdlPhainonUnion";
        /// <summary>
        /// Bundle asset looked up by TryCreateDisplay, and also the name of the cloned display
        /// prefab.
        /// </summary>
        internal const string DisplayPrefabName = "PhainonDisplay";
        /// <summary>
        /// Looked up only as a direct child of the union root, because Transform.Find without a
        /// slash searches one level.
        /// </summary>
        internal const string RigChildName = "PhainonRig";
        /// <summary>
        /// The transform at this entry must carry a Collider; SetupMainHurtbox turns it into the
        /// body's single hurtbox.
        /// </summary>
        internal const string MainHurtboxEntry = "MainHurtbox";
        /// <summary>
        /// Name of the one skin built in Apply.
        /// </summary>
        internal const string SkinName = "PhainonDefault";

        /// <summary>
        /// Used as the base footstep string only while the Phainon sound bank is not loaded.
        /// </summary>
        internal const string FootstepSound = "Play_player_footstep";       // Merc's emitter sound (placeholder)
        /// <summary>
        /// Passed to Asset.Load together with the legacy path; when the load yields null, footstep
        /// dust is switched off.
        /// </summary>
        internal const string FootstepDustKey = "RoR2/Base/Common/VFX/GenericFootstepDust.prefab";
        internal const string FootstepDustLegacyPath = "Prefabs/GenericFootstepDust";

        // Fallback AimOrigin/CameraPivot heights (m) when the Head/Chest
        // ChildLocator entries cannot be read or measure outside the
        // plausibility band.
        private const float DefaultAimOriginHeight = 1.6f;
        /// <summary>
        /// Both defaults are model-base heights that SetHeight uses unscaled; only the Khaslana
        /// fallback multiplies DefaultAimOriginHeight by the model scale.
        /// </summary>
        private const float DefaultCameraPivotHeight = 1.2f;
        /// <summary>
        /// Lower bound of MeasureHeight: for example, a Head entry left at the rig origin (y 0) is
        /// rejected, and the default is used instead.
        /// </summary>
        private const float MinPlausibleHeight = 0.5f;
        /// <summary>
        /// Upper bound at scale 1; PlaceAimAndCamera multiplies it by max(1, scale), so at scale 2
        /// heights up to 6 m pass, while at scale 0.5 the bound stays 3 m.
        /// </summary>
        private const float MaxPlausibleHeight = 3f;

        // Khaslana rides the Phainon rig when the union has a KhaslanaRig child.
        internal const string KhaslanaRigChildName = "KhaslanaRig";
        /// <summary>
        /// Created, or reused, as a child of the body prefab root rather than of the model, by
        /// PlaceKhaslanaAimOrigin.
        /// </summary>
        internal const string KhaslanaAimOriginName = "KhaslanaAimOrigin";
        /// <summary>
        /// Its measured height becomes the KhaslanaAimOrigin height.
        /// </summary>
        internal const string KhaslanaHeadEntry = "KhaslanaHead";
        /// <summary>
        /// Measured only for the log summary; it does not move anything.
        /// </summary>
        internal const string KhaslanaChestEntry = "KhaslanaChest";
        internal const string KhaslanaWeaponEntry = "KhaslanaWeaponMesh";
        /// <summary>
        /// Metres added above the union AimOrigin, multiplied by the model scale, when KhaslanaHead
        /// cannot be measured; at scale 1.5 this adds 0.9 m.
        /// </summary>
        internal const float KhaslanaHoverRise = 0.6f;
        // Held Soulscorch sword prop (root with its mesh child) and Phainon's
        // wings prop (root with its mesh child).
        internal const string SoulscorchSwordEntry = "KhaslanaSoulscorchSword";
        /// <summary>
        /// Renderer presence at this mesh entry sets HasSoulscorchSword, while the root entry above
        /// it receives the melt and pose components.
        /// </summary>
        internal const string SoulscorchSwordMeshEntry = "KhaslanaSoulscorchSwordMesh";
        internal const string WingsPropEntry = "PhainonWings";
        /// <summary>
        /// Renderer presence at this entry sets HasWings.
        /// </summary>
        internal const string WingsPropMeshEntry = "PhainonWingsMesh";
        /// <summary>
        /// Used only in the final log line, multiplied by the model scale; at scale 1 the log
        /// reports 1.856 m.
        /// </summary>
        internal const float HsrHeight = 1.856f;

        // The model is scaled by the ModelScale config value (clamped).
        private static float ModelScale => Mathf.Clamp(Config.modelScale.Value, 0.25f, 4f);

        /// <summary>
        /// Set from Apply's result, or in the catch path from whether the union already became the
        /// model transform; TryCreateDisplay builds nothing while this is false.
        /// </summary>
        internal static bool Applied { get; private set; }
        /// <summary>
        /// Gates the Khaslana renderers, the Khaslana aim origin, the Khaslana cloth, the Khaslana
        /// animator probe and the display's separate skin.
        /// </summary>
        internal static bool HasKhaslanaRig { get; private set; }
        /// <summary>
        /// Both flags come from renderer presence at the prop mesh entries, checked in Apply after
        /// the swap.
        /// </summary>
        internal static bool HasSoulscorchSword { get; private set; }
        internal static bool HasWings { get; private set; }

        /// <summary>
        /// Built in Apply; TryCreateDisplay reuses its icon for the display's own skin.
        /// </summary>
        internal static SkinDef defaultSkin;

        // Probed animator states ("layer/state") and parameters ("#name").
        // Null when the animator contract check never ran (placeholder body).
        private static HashSet<string> probed;
        /// <summary>
        /// Stays null unless the Khaslana rig was detected when the contract check ran.
        /// </summary>
        private static HashSet<string> probedKhaslana;

        /// <summary>
        /// Three-valued: null means no probe ran, false means probed and absent. Keys join layer
        /// and state, so ("Body", "Idle") is looked up as "Body/Idle".
        /// </summary>
        internal static bool? ProbeHasState(string layer, string state) =>
            probed?.Contains(layer + "/" + state);
        /// <summary>
        /// Parameters are stored with a '#' prefix, so they cannot collide with a layer/state key
        /// in the same set.
        /// </summary>
        internal static bool? ProbeHasParameter(string parameter) =>
            probed?.Contains("#" + parameter);
        /// <summary>
        /// Same scheme as the Phainon queries, but over the set filled from the Khaslana rig's
        /// animator.
        /// </summary>
        internal static bool? ProbeHasKhaslanaState(string layer, string state) =>
            probedKhaslana?.Contains(layer + "/" + state);
        internal static bool? ProbeHasKhaslanaParameter(string parameter) =>
            probedKhaslana?.Contains("#" + parameter);

        // Applies mdlPhainonUnion to the working body. The union prefab asset
        // itself is never mutated; the body clone gets a fresh instance. False
        // keeps the Merc placeholder model.
        internal static bool TryApplyBundleModel(GameObject bodyPrefab) {
            // Returns before anything is loaded, so Applied stays false and the display also keeps
            // the placeholder.
            if (!Config.useBundleModel.Value) {
                Log.Info("Model: 'Use Bundle Model' is off; keeping the Merc placeholder model");
                return false;
            }
            // Checking presence before loading keeps a missing asset at Info level; the message
            // says whether the bundle loaded at all and how many assets it lists.
            if (!Asset.HasBundleAsset(UnionPrefabName)) {
                Log.Info("Model: " + UnionPrefabName + " not in " + "phainon.bundle" +
                         " (" + (Asset.Bundle ? "bundle loaded, " + Asset.BundleAssetNames.Length + " assets" : "no bundle") + "); keeping the Merc placeholder model");
                return false;
            }

            // A failed load returns false without a log and leaves Applied untouched.
            var unionPrefab = Asset.LoadBundleAsset<GameObject>(UnionPrefabName);
            if (!unionPrefab) return false;

            // Apply can throw after the old model is gone. The union is assigned to the locator
            // before the old model is destroyed, so a model transform named UnionPrefabName means
            // the swap had already happened.
            try {
                Applied = Apply(bodyPrefab, unionPrefab);
            } catch (Exception ex) {
                var locator = bodyPrefab.GetComponent<ModelLocator>();
                Applied = locator && locator.modelTransform && locator.modelTransform.name == UnionPrefabName;
                Log.Error("Model: applying " + UnionPrefabName + " threw " + (Applied ? "after the model swap; the body is only partly set up"
                                                                                      : "before the model swap; keeping the Merc placeholder model") + ": " + ex);
            }
            // Also true in the partly set-up case, so callers go on with the union model.
            return Applied;
        }

        /// <summary>
        /// Returns false only at its two early exits, before the body has been changed; past the
        /// swap it returns true unless it throws.
        /// </summary>
        private static bool Apply(GameObject bodyPrefab, GameObject unionPrefab) {
            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            var modelTransform = modelLocator ? modelLocator.modelTransform : null;
            if (!modelTransform) {
                Log.Error("Model: the body clone has no model transform; keeping it as is");
                return false;
            }
            // The union is parented beside the old model so that it takes the base's offset; when
            // the locator has no base transform, the old model's parent serves.
            var modelBase = modelLocator.modelBaseTransform ? modelLocator.modelBaseTransform : modelTransform.parent;

            // Fetched before the swap; any of these may be null, and the later steps check
            // characterDirection and cameraTargetParams, and check body where it is dereferenced,
            // before use.
            var body = bodyPrefab.GetComponent<CharacterBody>();
            var characterDirection = bodyPrefab.GetComponent<CharacterDirection>();
            var cameraTargetParams = bodyPrefab.GetComponent<CameraTargetParams>();

            // Union prefab instantiated under the Merc body's model-base
            // transform (the Merc model itself is destroyed below).
            var union = UnityEngine.Object.Instantiate(unionPrefab, modelBase, false);
            union.name = UnionPrefabName;
            // Instantiating with worldPositionStays false, plus zero position and identity
            // rotation, pins the root to the base origin.
            union.transform.localPosition = Vector3.zero;
            union.transform.localRotation = Quaternion.identity;
            // Read once and passed to the aim and Khaslana placement, so every height uses the
            // same clamped value.
            float scale = ModelScale;
            union.transform.localScale = Vector3.one * scale;

            // The lookups run on the instance, so the contract is checked on what will actually be
            // attached.
            var locator = union.GetComponent<ChildLocator>();
            var rigAnimator = FindPhainonAnimator(union.transform, warn: true);
            var mainHurtbox = locator ? locator.FindChild(MainHurtboxEntry) : null;

            // All failed requirements are collected before deciding, so one error line lists every
            // problem. The Collider check runs only when the entry exists, and the renderer check
            // only when the locator exists.
            var missing = new List<string>();
            if (!locator) missing.Add("no ChildLocator on the root");
            if (!rigAnimator) missing.Add("no Animator on a child ('PhainonRig')");
            if (union.GetComponent<Animator>()) missing.Add("an Animator on the root (it must be on the rig child)");
            if (locator && !mainHurtbox) missing.Add("no ChildLocator entry '" + MainHurtboxEntry + "'");
            if (mainHurtbox && !mainHurtbox.GetComponent<Collider>()) missing.Add("no Collider on '" + MainHurtboxEntry + "'");
            // Only the first entry (BodyMesh) is required; BuildRendererInfos skips the other
            // entries when they are absent.
            if (locator && !FindRenderer(locator, RendererEntries[0])) missing.Add("no renderer at ChildLocator entry '" + RendererEntries[0] + "'");
            if (missing.Count > 0) {
                UnityEngine.Object.DestroyImmediate(union); // nothing bound yet: raw DestroyImmediate is safe
                Log.Error("Model: " + UnionPrefabName + " breaks the contract (" + string.Join("; ", missing) + "); keeping the Merc placeholder model");
                return false;
            }

            // The Khaslana rig child counts only if it and the root's
            // ParentConstraintSwitcher exist intact.
            HasKhaslanaRig = DetectKhaslanaRig(union, locator, out var constraintSwitcher);

            // The Merc model's first skin icon is the fallback skin icon.
            var bodySkinController = modelTransform.GetComponent<ModelSkinController>();
            // The old model's first skin icon is read here because that model is destroyed a few
            // steps later; each null along the chain just leaves no fallback icon.
            var skinIcon = Modules.UiArt.IconOr("texPhainonSkin_Default",
                bodySkinController && bodySkinController.skins != null && bodySkinController.skins.Length > 0 && bodySkinController.skins[0] ? bodySkinController.skins[0].icon : null,
                "default skin");

            // Conversion runs on the instance before the renderer infos are built, so the
            // materials it leaves on the renderers become their default materials. The returned
            // count only feeds the log.
            var materialsConverted = Materials.ConvertAll(union);
            MaterialTuning.ApplyAtStartup();

            // Hand the rig child Animator to the ModelLocator and swap the
            // model transform over to the union.
            modelLocator.forcedAnimatorAtStart = rigAnimator;
            modelLocator.modelTransform = union.transform;
            modelLocator.modelBaseTransform = modelBase;
            // The name is kept only for the log, because the object is gone after the next line.
            var mercName = modelTransform.name;
            // Destroyed immediately rather than at frame end, so the reference scan that follows
            // already sees those objects as destroyed.
            UnityEngine.Object.DestroyImmediate(modelTransform.gameObject);

            // Dangling references to the destroyed Merc model are nulled so no
            // prefab field points at a destroyed Merc object.
            List<string> cleared;
            // A failure in the reflection scan is only logged; the swap has already happened, so
            // setup continues with an empty list.
            try {
                cleared = ClearDanglingReferences(bodyPrefab);
            } catch (Exception ex) {
                cleared = new List<string>();
                Log.Warning("Model: scanning the body for Merc references failed: " + ex.GetType().Name + ": " + ex.Message);
            }

            if (characterDirection) {
                // The direction component now reads the rig child's Animator instead of the
                // destroyed one.
                characterDirection.modelAnimator = rigAnimator;
                // Without a RootMotionAccumulator the body yaw is not driven
                // from the root rotation.
                if (!characterDirection.rootMotionAccumulator) characterDirection.driveFromRootRotation = false;
            }

            // GetOrAdd keeps any CharacterModel authored on the prefab and overwrites only the
            // fields set here.
            var characterModel = GetOrAdd<CharacterModel>(union);
            characterModel.body = body;
            // The union's renderers (plus the Khaslana rig's meshes when present)
            // followed by the prop renderers.
            var batchedEntries = HasKhaslanaRig ? RendererEntries.Concat(KhaslanaRendererEntries) : RendererEntries;
            characterModel.baseRendererInfos = BuildRendererInfos(locator, batchedEntries.Concat(PropRendererEntries), out var rendererNames);
            // The prop flags depend only on the mesh entries having renderers; whether the roots
            // exist is reported separately in the log below.
            HasSoulscorchSword = FindRenderer(locator, SoulscorchSwordMeshEntry);
            HasWings = FindRenderer(locator, WingsPropMeshEntry);
            // Soulscorch sword melt and pose components on the sword root.
            var swordRoot = HasSoulscorchSword ? locator.FindChild(SoulscorchSwordEntry) : null;
            // Null when there is no sword, which tells the log line to leave out the melt part.
            string swordMeltSummary = swordRoot
                ? Visuals.SoulscorchSwordMelt.AttachTo(swordRoot) + "; pose: " + Components.SoulscorchSwordPose.AddTo(swordRoot)
                : null;
            characterModel.autoPopulateLightInfos = true;
            // constraintSwitcher is passed even when Khaslana detection failed, so it may be null
            // or a switcher with no live constraints.
            characterModel.itemDisplayRuleSet = PhainonItemDisplays.Build(union, locator, modelBase, constraintSwitcher);

            // The returned group supplies the hurtbox count for the final log.
            var mainHurtboxCollider = SetupMainHurtbox(bodyPrefab, union, mainHurtbox);

            var aimAnimator = GetOrAdd<AimAnimator>(union);
            aimAnimator.inputBank = bodyPrefab.GetComponent<InputBankTest>();
            aimAnimator.directionComponent = characterDirection;
            // Aim pose limits in degrees: pitch ±60 and yaw ±80, with the give-up ranges and
            // duration as the AimAnimator's remaining tuning.
            aimAnimator.pitchRangeMax = 60f;
            aimAnimator.pitchRangeMin = -60f;
            aimAnimator.yawRangeMax = 80f;
            aimAnimator.yawRangeMin = -80f;
            aimAnimator.pitchGiveupRange = 30f;
            aimAnimator.yawGiveupRange = 10f;
            aimAnimator.giveupDuration = 3f;

            // Footsteps: Phainon's sounds once the sound bank is loaded,
            // otherwise the Merc emitter's footstep sound (placeholder).
            var footstepHost = rigAnimator.gameObject;
            var footstepHandler = GetOrAdd<FootstepHandler>(footstepHost);
            footstepHandler.modelTransformOverride = union.transform;
            footstepHandler.baseFootstepString = Modules.PhainonSounds.BankLoaded ? "Play_Phainon_Footstep" : FootstepSound;
            footstepHandler.sprintFootstepOverrideString = Modules.PhainonSounds.BankLoaded ? "Play_Phainon_FootstepSprint" : "";
            var footstepDust = Asset.Load<GameObject>(FootstepDustKey, FootstepDustLegacyPath);
            // Dust is switched on only when the prefab load returned something.
            footstepHandler.enableFootstepDust = footstepDust != null;
            footstepHandler.footstepDustPrefab = footstepDust;

            var modelSkinController = GetOrAdd<ModelSkinController>(union);
            // Controller and avatar are taken from the rig child, because the union root carries
            // no Animator of its own.
            modelSkinController._animatorController = rigAnimator.runtimeAnimatorController;
            modelSkinController._avatar = rigAnimator.avatar;
            // The skin uses the same renderer-info array just built, so it covers the Khaslana
            // meshes and props whenever they were batched.
            defaultSkin = Modules.Skins.CreateSkinDef(SkinName, "PHAINON_SKIN_DEFAULT_NAME", skinIcon,
                                                     characterModel.baseRendererInfos, union, null);
            // A single skin that replaces any skins authored on the prefab.
            modelSkinController.skins = new[] { defaultSkin };
            bodyPrefab.AddComponent<Components.CombatAnimatorParam>();

            var aimPlacement = PlaceAimAndCamera(body, cameraTargetParams, modelBase, locator, scale);

            // Must follow PlaceAimAndCamera, because PlaceKhaslanaAimOrigin reads the AimOrigin
            // position that call has just set.
            string khaslanaAimSummary = HasKhaslanaRig ? PlaceKhaslanaAimOrigin(bodyPrefab, body, modelBase, locator, scale) : null;

            var cloakSummary = Visuals.PhainonCloth.AddTo(rigAnimator.transform);
            // The weight component is added only if a DynamicBone sits on the rig child at this
            // point.
            if (rigAnimator.GetComponent<DynamicBone>()) bodyPrefab.AddComponent<Components.PhainonClothWeight>();

            string khaslanaClothSummary = null;
            if (HasKhaslanaRig) {
                // A direct-child lookup; when HasKhaslanaRig is set, DetectKhaslanaRig has already
                // confirmed that this child exists.
                var khaslanaRigTransform = union.transform.Find(KhaslanaRigChildName);
                khaslanaClothSummary = Visuals.KhaslanaCloth.AddTo(khaslanaRigTransform);
                if (khaslanaRigTransform.GetComponent<DynamicBone>()) bodyPrefab.AddComponent<Components.KhaslanaClothWeight>();
            }
            Log.Info("Model: replaced " + mercName + " under " + modelBase.name + "; " + materialsConverted + " material(s) converted; " +
                     "renderers [" + string.Join(", ", rendererNames) + "]; " + aimPlacement + "; skin icon " + (skinIcon ? skinIcon.name : "<none>") +
                     "; footstep dust " + (footstepDust ? footstepDust.name : "<none>") +
                     "; " + cloakSummary + "; " + (cleared.Count > 0 ? "cleared Merc references: " + string.Join(", ", cleared) : "no Merc references left"));
            Log.Info("Model: M6 props: soulscorch sword " + (HasSoulscorchSword ? "yes" : "no") +
                     ", wings " + (HasWings ? "yes" : "no") +
                     (HasSoulscorchSword || HasWings
                         ? " (roots " + SoulscorchSwordEntry + " " + (locator.FindChild(SoulscorchSwordEntry) ? "found" : "missing") +
                           ", " + WingsPropEntry + " " + (locator.FindChild(WingsPropEntry) ? "found" : "missing") +
                           "; materials converted with the model)"
                         : "") +
                     (swordMeltSummary != null ? "; sword melt: " + swordMeltSummary : ""));
            // Instantiates a fresh copy of the prefab asset and fills the probe sets; it runs
            // last, and its layer count, 0 on failure, feeds the final log.
            int layerCount = CheckAnimatorContract(unionPrefab, out var khaslanaAnimatorSummary);
            if (HasKhaslanaRig) {
                // Counts the names whose entry part starts with "Khaslana"; each name is
                // "entry=renderer".
                int khaslanaRenderers = rendererNames.Count(n => n.StartsWith("Khaslana"));
                Log.Info("Model: Khaslana rig present: renderers " + khaslanaRenderers + " of " + KhaslanaRendererEntries.Length +
                         " [" + string.Join(", ", rendererNames.Where(n => n.StartsWith("Khaslana"))) + "] (the KhaslanaSkill* props are " +
                         "inactive until M6, listed for skin/overlays); constraints " + constraintSwitcher.constraintArray.Count(c => c) +
                         " (switcher on the root); " + khaslanaAimSummary + "; " + khaslanaClothSummary +
                         "; " + khaslanaAnimatorSummary);
            }
            // The reported height is HsrHeight × scale, for example 1.856 × 1.5 = 2.784 m.
            Log.Info("Model: " + UnionPrefabName + " applied (renderers " + characterModel.baseRendererInfos.Length + ", " +
                     "locator entries " + locator.Count + ", animator layers " + layerCount + ", hurtboxes " + mainHurtboxCollider.hurtBoxes.Length + ", " +
                     "scale " + scale.ToString("0.###") + " = " + (HsrHeight * scale).ToString("0.###") + " m)");
            return true;
        }

        /// <summary>
        /// Overload used by the display, which batches only the Phainon entries.
        /// </summary>
        internal static CharacterModel.RendererInfo[] BuildRendererInfos(ChildLocator locator, out List<string> names)
            => BuildRendererInfos(locator, RendererEntries, out names);

        /// <summary>
        /// Walks the entries in order and skips any without a transform or Renderer. Each info
        /// takes the renderer's current shared material as its default, casts shadows, accepts
        /// overlays and stays visible on death. names collects "entry=renderer" strings for the
        /// logs.
        /// </summary>
        internal static CharacterModel.RendererInfo[] BuildRendererInfos(ChildLocator locator, IEnumerable<string> entries, out List<string> names) {
            var result = new List<CharacterModel.RendererInfo>();
            names = new List<string>();
            foreach (var entry in entries) {
                var renderer = FindRenderer(locator, entry);
                if (!renderer) continue;
                result.Add(new CharacterModel.RendererInfo {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    hideOnDeath = false,
                });
                names.Add(entry + "=" + renderer.name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Null when the locator is null, the entry is unknown, or the transform has no Renderer.
        /// </summary>
        private static Renderer FindRenderer(ChildLocator locator, string entry) {
            var transform = locator ? locator.FindChild(entry) : null;
            return transform ? transform.GetComponent<Renderer>() : null;
        }

        // The Animator on 'PhainonRig'. Falls back to any Animator under the
        // union root outside the Khaslana rig.
        private static Animator FindPhainonAnimator(Transform union, bool warn) {
            var rigTransform = union.Find(RigChildName);
            var animator = rigTransform ? rigTransform.GetComponent<Animator>() : null;
            if (animator) return animator;
            var khaslanaRig = union.Find(KhaslanaRigChildName);
            // Fallback: the first Animator in hierarchy order, inactive ones included, that is
            // neither on the root nor on or under KhaslanaRig, so Khaslana's Animator is never
            // taken for Phainon's.
            animator = union.GetComponentsInChildren<Animator>(true)
                            .FirstOrDefault(a => a.transform != union
                                              && (!khaslanaRig || (a.transform != khaslanaRig && !a.transform.IsChildOf(khaslanaRig))));
            // The probe passes warn false so that Apply's warning is not repeated.
            if (animator && warn) Log.Warning("Model: no Animator on '" + RigChildName + "'; using the one on '" + animator.name + "'");
            return animator;
        }

        // The Khaslana rig child plus its ChildLocator entries and
        // ParentConstraintSwitcher. Missing or half-wired rigs keep Khaslana on
        // the placeholder visuals on the Phainon rig.
        private static bool DetectKhaslanaRig(GameObject union, ChildLocator locator, out ParentConstraintSwitcher constraintSwitcher) {
            // Fetched first so the out value is set on every return path.
            constraintSwitcher = union.GetComponent<ParentConstraintSwitcher>();
            var khaslanaRigTransform = union.transform.Find(KhaslanaRigChildName);
            var khaslanaAnimator = khaslanaRigTransform ? khaslanaRigTransform.GetComponent<Animator>() : null;
            var missingRig = new List<string>();
            // The rig checks are chained, so only the first missing rig piece is reported; the
            // switcher and renderer checks run on their own.
            if (!khaslanaRigTransform) missingRig.Add("no '" + KhaslanaRigChildName + "' child");
            else if (!khaslanaAnimator) missingRig.Add("no Animator on '" + KhaslanaRigChildName + "'");
            else if (!khaslanaAnimator.runtimeAnimatorController) missingRig.Add("no controller on the '" + KhaslanaRigChildName + "' Animator");
            if (!constraintSwitcher) missingRig.Add("no ParentConstraintSwitcher on the root");
            else if (constraintSwitcher.constraintArray == null || !constraintSwitcher.constraintArray.Any(c => c)) missingRig.Add("an empty ParentConstraintSwitcher");
            // KhaslanaBodyMesh, the first Khaslana entry, is the one Khaslana renderer required.
            if (!FindRenderer(locator, KhaslanaRendererEntries[0])) missingRig.Add("no renderer at ChildLocator entry '" + KhaslanaRendererEntries[0] + "'");
            if (missingRig.Count > 0) {
                Log.Info("Model: no Khaslana rig (" + string.Join("; ", missingRig) + "); Khaslana keeps the M4 placeholder visuals on the Phainon rig");
                return false;
            }

            // The Khaslana rig is saved inactive; an active one is deactivated.
            bool rigActive = khaslanaRigTransform.gameObject.activeSelf;
            // Only the body's instance is deactivated; the prefab asset keeps its saved state, and
            // ProbeKhaslana activates the rig only on its own probe copy.
            if (rigActive) {
                Log.Warning("Model: '" + KhaslanaRigChildName + "' is saved active (contract: inactive); deactivating it");
                khaslanaRigTransform.gameObject.SetActive(false);
            }
            return true;
        }

        // Places the KhaslanaAimOrigin child at the measured KhaslanaHead
        // height; when the head cannot be measured, at the body's AimOrigin
        // height plus the scaled hover rise.
        private static string PlaceKhaslanaAimOrigin(GameObject bodyPrefab, CharacterBody body, Transform modelBase, ChildLocator locator, float scale) {
            // Starts from the body's AimOrigin in model-base space, already moved by
            // PlaceAimAndCamera; with no AimOrigin it uses DefaultAimOriginHeight × scale above
            // the base origin.
            var unionAimOrigin = body ? body.aimOriginTransform : null;
            var aimOriginPosition = unionAimOrigin ? modelBase.InverseTransformPoint(unionAimOrigin.position) : new Vector3(0f, DefaultAimOriginHeight * scale, 0f);
            // The bound is 3.6 m × max(1, scale), so at scale 2 heads up to 7.2 m pass; the lower
            // bound stays MinPlausibleHeight.
            float maxHeight = 3.6f * Mathf.Max(1f, scale);
            float? khaslanaHeight = MeasureHeight(locator, KhaslanaHeadEntry, modelBase, maxHeight);
            float? chestHeight = MeasureHeight(locator, KhaslanaChestEntry, modelBase, maxHeight);
            float unionAimHeight = aimOriginPosition.y;
            // Only y changes, while x and z stay the AimOrigin's. Worked case: head unmeasurable,
            // AimOrigin at 1.60 m, scale 1.5 gives 1.60 + 0.6 × 1.5 = 2.50 m.
            aimOriginPosition.y = khaslanaHeight ?? unionAimHeight + KhaslanaHoverRise * scale;

            // An existing direct child with this name is reused, so a second run does not add a
            // duplicate.
            var khaslanaAimOrigin = bodyPrefab.transform.Find(KhaslanaAimOriginName);
            var khaslanaAimOriginTransform = khaslanaAimOrigin ? khaslanaAimOrigin : new GameObject(KhaslanaAimOriginName).transform;
            // Parented without keeping world position, then placed in world space from the
            // model-base point, so it lands at the computed height whatever the root's transform.
            khaslanaAimOriginTransform.SetParent(bodyPrefab.transform, false);
            khaslanaAimOriginTransform.position = modelBase.TransformPoint(aimOriginPosition);
            // Copies the AimOrigin's rotation when there is one, otherwise the body root's.
            khaslanaAimOriginTransform.rotation = unionAimOrigin ? unionAimOrigin.rotation : bodyPrefab.transform.rotation;
            return "KhaslanaHead y " + (khaslanaHeight.HasValue ? khaslanaHeight.Value.ToString("0.00") : "<unmeasured>") +
                   ", KhaslanaChest y " + (chestHeight.HasValue ? chestHeight.Value.ToString("0.00") : "<unmeasured>") + " m; " +
                   KhaslanaAimOriginName + " y " + aimOriginPosition.y.ToString("0.00") + " m (" +
                   (khaslanaHeight.HasValue ? KhaslanaHeadEntry : "AimOrigin " + unionAimHeight.ToString("0.00") + " + " + KhaslanaHoverRise + " × " + scale.ToString("0.###")) + ")";
        }

        // One bullseye hurtbox on the 'MainHurtbox' entry, grouped on the
        // union root.
        private static HurtBoxGroup SetupMainHurtbox(GameObject bodyPrefab, GameObject union, Transform mainHurtbox) {
            // The group goes on the union root and the hurtbox on the MainHurtbox entry, whose
            // GameObject is moved to the entityPrecise layer.
            var hurtBoxGroup = GetOrAdd<HurtBoxGroup>(union);
            var hurtBox = GetOrAdd<HurtBox>(mainHurtbox.gameObject);
            mainHurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            // The one hurtbox is both the bullseye and the main hurtbox, so it gets index 0 and
            // the group a bullseye count of 1.
            hurtBox.isBullseye = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            // Attach the group by hand (the hurtbox prefab pattern).
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.indexInGroup = 0;
            // Replaces any hurtbox list already on the group with just this one.
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;
            return hurtBoxGroup;
        }

        // AimOrigin from the Head entry, CameraPivot from the Chest entry
        // (m above the model base).
        private static string PlaceAimAndCamera(CharacterBody body, CameraTargetParams cameraTargetParams, Transform modelBase, ChildLocator locator, float scale) {
            // The upper bound grows with the model scale, like the Khaslana bound.
            float maxHeight = MaxPlausibleHeight * Mathf.Max(1f, scale);
            // Head drives AimOrigin and Chest drives CameraPivot; a missing or implausible
            // measurement falls back to that anchor's fixed default.
            var aimOriginSummary = SetHeight(body ? body.aimOriginTransform : null, modelBase,
                MeasureHeight(locator, "Head", modelBase, maxHeight), DefaultAimOriginHeight, "AimOrigin");
            var cameraPivotSummary = SetHeight(cameraTargetParams ? cameraTargetParams.cameraPivotTransform : null, modelBase,
                MeasureHeight(locator, "Chest", modelBase, maxHeight), DefaultCameraPivotHeight, "CameraPivot");
            return aimOriginSummary + ", " + cameraPivotSummary;
        }

        // null when the entry is missing or outside the plausibility band
        // (MinPlausibleHeight to maxHeight, m above the model base).
        private static float? MeasureHeight(ChildLocator locator, string entry, Transform modelBase, float maxHeight) {
            var transform = locator ? locator.FindChild(entry) : null;
            if (!transform) return null;
            // Measured in model-base local space; because the entry sits under the scaled union,
            // the height already includes the scale. At scale 1, a Head at 1.7 m passes, while 0.3
            // m or 3.5 m returns null.
            var height = modelBase.InverseTransformPoint(transform.position).y;
            return height >= MinPlausibleHeight && height <= maxHeight ? height : (float?)null;
        }

        /// <summary>
        /// Replaces only the y coordinate in model-base space and keeps x and z. The summary gives
        /// the path below the base's parent, the old and new y, and whether the value came from the
        /// rig or the default.
        /// </summary>
        private static string SetHeight(Transform t, Transform modelBase, float? measured, float fallback, string label) {
            if (!t) return label + " <missing>";
            var local = modelBase.InverseTransformPoint(t.position);
            var old = local.y;
            local.y = measured ?? fallback;
            t.position = modelBase.TransformPoint(local);
            return label + " (" + PathFrom(modelBase.parent, t) + ") y " + old.ToString("0.00") + " -> " + local.y.ToString("0.00") +
                   " m (" + (measured.HasValue ? "rig" : "default") + ")";
        }

        // Nulls fields on the body's components that point at a destroyed
        // Unity object; arrays still listing destroyed objects are reported.
        private static List<string> ClearDanglingReferences(GameObject bodyPrefab) {
            var cleared = new List<string>();
            // Inactive children are included, so every component on the body is scanned.
            foreach (var component in bodyPrefab.GetComponentsInChildren<Component>(true)) {
                if (!component) continue;
                Type type = component.GetType();
                // Walks up the inheritance chain with DeclaredOnly, so private fields of base
                // classes are seen too; it stops at MonoBehaviour or Component, so Unity's own
                // fields are left alone.
                while (type != null && type != typeof(MonoBehaviour) && type != typeof(Component)) {
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)) {
                        if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)) {
                            var value = field.GetValue(component);
                            // value != null tests the managed reference, while Unity's bool
                            // conversion is false for a destroyed object; together they pick out
                            // references to destroyed objects and leave unassigned fields alone.
                            if (value != null && !(UnityEngine.Object)value) {
                                field.SetValue(component, null);
                                cleared.Add(component.GetType().Name + "." + field.Name);
                            }
                        } else if (field.FieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType.GetElementType())) {
                            // Arrays are only reported, not edited; the 'as' cast accepts arrays
                            // of any UnityEngine.Object subtype through array covariance.
                            var array = field.GetValue(component) as UnityEngine.Object[];
                            // Same test per element: a non-null reference whose Unity bool
                            // conversion is false.
                            if (array != null && array.Any(o => (object)o != null && !(bool)o))
                                Log.Warning("Model: " + component.GetType().Name + "." + field.Name + " still lists destroyed Merc objects");
                        }
                    }
                    type = type.BaseType;
                }
            }
            return cleared;
        }

        // Instantiates a probe copy of the union prefab and verifies the
        // animator controller/layer/state/parameter contract. Warnings name
        // every missing piece.
        private static int CheckAnimatorContract(GameObject unionPrefab, out string khaslanaSummary) {
            khaslanaSummary = null;
            GameObject probe = null;
            // Both sets are created before probing. If probing throws, they stay empty or partly
            // filled, so the queries answer false rather than null.
            probed = new HashSet<string>();
            probedKhaslana = HasKhaslanaRig ? new HashSet<string>() : null;
            try {
                // A separate instance is probed because ProbeKhaslana activates the Khaslana rig
                // on it, which must not happen to the body's union.
                probe = UnityEngine.Object.Instantiate(unionPrefab);
                int layers = ProbePhainon(probe, out var parameterTypes);
                if (HasKhaslanaRig) khaslanaSummary = ProbeKhaslana(probe, parameterTypes);
                return layers;
            } catch (Exception ex) {
                Log.Warning("Model: animator contract check failed: " + ex.GetType().Name + ": " + ex.Message);
                // Gives the Khaslana log line a failure reason; the caller prints it only when the
                // rig exists.
                khaslanaSummary ??= "animKhaslana probe failed (" + ex.GetType().Name + ")";
                return 0;
            } finally {
                // The probe is destroyed whenever it was created, on success and on failure.
                if (probe) UnityEngine.Object.DestroyImmediate(probe);
            }
        }

        private static int ProbePhainon(GameObject probe, out Dictionary<string, AnimatorControllerParameterType> parameterTypes) {
            parameterTypes = new Dictionary<string, AnimatorControllerParameterType>();
            // Same lookup as Apply, but silent.
            var animator = FindPhainonAnimator(probe.transform, warn: false);
            // Returning here leaves parameterTypes empty and probed as the empty set, so every
            // Phainon query answers false.
            if (!animator || !animator.runtimeAnimatorController) {
                Log.Warning("Model: the rig Animator has no controller");
                return 0;
            }
            var problems = new List<string>();
            var layerNames = Enumerable.Range(0, animator.layerCount).Select(animator.GetLayerName).ToList();
            problems.AddRange(ExpectedLayers.Where(l => !layerNames.Contains(l)).Select(l => "layer '" + l + "'"));
            // Body states are accepted under their short name or their "Body."-qualified name; see
            // HasState.
            problems.AddRange(ExpectedBodyStates.Where(s => !HasState(animator, "Body", s)).Select(s => "state Body/" + s));
            problems.AddRange(VanillaStates.Where(p => !HasState(animator, p.layer, p.state)).Select(p => "state " + p.layer + "/" + p.state + " (vanilla)"));
            // Types are recorded for ProbeKhaslana's comparison; if a name repeats, the last type
            // wins.
            foreach (var p in animator.parameters) parameterTypes[p.name] = p.type;
            var parameters = new HashSet<string>(parameterTypes.Keys);
            problems.AddRange(ExpectedParameters.Where(p => !parameters.Contains(p)).Select(p => "parameter '" + p + "'"));
            // Skill probing runs even when base items are missing; missing base items only produce
            // a warning.
            ProbeSkillStates(animator, parameters);
            var summary = "Model: controller '" + animator.runtimeAnimatorController.name + "', layers [" + string.Join(", ", layerNames) + "], " +
                          parameters.Count + " parameters, avatar " + (animator.avatar ? animator.avatar.name : "<none>");
            if (problems.Count > 0) Log.Warning(summary + "; missing " + string.Join(", ", problems));
            else Log.Info(summary + "; contract ok");
            // The layer count only feeds the final log line in Apply.
            return animator.layerCount;
        }

        // Verifies the Khaslana rig's animator: layers, shared parameters (which
        // must match animPhainon's types) and the Khaslana skill states.
        private static string ProbeKhaslana(GameObject probe, Dictionary<string, AnimatorControllerParameterType> phainonParameters) {
            var rigTransform = probe.transform.Find(KhaslanaRigChildName);
            var animator = rigTransform ? rigTransform.GetComponent<Animator>() : null;
            if (!animator) return "animKhaslana not probed (no " + KhaslanaRigChildName + " Animator on the probe)";
            // Activate the rig on the probe so its animator can be read.
            rigTransform.gameObject.SetActive(true);
            // The controller and layer count are checked only after activation, because the rig is
            // saved inactive.
            if (!animator.runtimeAnimatorController || animator.layerCount == 0)
                return "animKhaslana not probed (no controller / no layers after activation); Khaslana skill states off";
            var problems = new List<string>();
            var layerNames = Enumerable.Range(0, animator.layerCount).Select(animator.GetLayerName).ToList();
            problems.AddRange(ExpectedLayers.Where(l => !layerNames.Contains(l)).Select(l => "layer '" + l + "'"));
            var parameterTypes = new Dictionary<string, AnimatorControllerParameterType>();
            foreach (var p in animator.parameters) parameterTypes[p.name] = p.type;
            // The Khaslana rig is checked against the same expected parameters as Phainon's; a
            // parameter that animPhainon lacks is not type-compared.
            foreach (var parameter in ExpectedParameters) {
                if (!parameterTypes.TryGetValue(parameter, out var type)) {
                    problems.Add("parameter '" + parameter + "'");
                    continue;
                }
                // A shared parameter must agree in type with animPhainon's.
                if (phainonParameters.TryGetValue(parameter, out var phainonType) && phainonType != type)
                    problems.Add("parameter '" + parameter + "' is " + type + ", animPhainon's is " + phainonType);
            }
            var present = new List<string>();
            var absent = new List<string>();
            // Only the states and parameters found here enter probedKhaslana, so ProbeHasKhaslana*
            // returns false for the absent ones.
            foreach (var (layer, state) in Visuals.BundleVisuals.KhaslanaProbeStates) {
                var key = layer + "/" + state;
                if (HasState(animator, layer, state)) { probedKhaslana.Add(key); present.Add(key); } else absent.Add(key);
            }
            foreach (var parameter in Visuals.BundleVisuals.KhaslanaProbeParameters) {
                if (parameterTypes.ContainsKey(parameter)) probedKhaslana.Add("#" + parameter);
                else absent.Add("parameter '" + parameter + "'");
            }
            // Missing pieces only warn; the summary string repeats them for the rig log line in
            // Apply.
            if (problems.Count > 0 || absent.Count > 0) Log.Warning("Model: animKhaslana contract: missing [" + string.Join(", ", problems.Concat(absent)) + "]");
            return "controller '" + animator.runtimeAnimatorController.name + "' (avatar " + (animator.avatar ? animator.avatar.name : "<none>") + "), " +
                   "layers [" + string.Join(", ", layerNames) + "], " + parameterTypes.Count + " parameters; states present [" + string.Join(", ", present) + "]" +
                   ((absent.Count > 0 || problems.Count > 0) ? "; missing [" + string.Join(", ", problems.Concat(absent)) + "]" : "; contract ok");
        }

        // Records which skill states and rate parameters animPhainon has;
        // absent ones keep their skill animations off.
        private static void ProbeSkillStates(Animator animator, HashSet<string> parameters) {
            // probed is replaced again here, so it ends up holding only the skill probe states and
            // parameters, not the base contract items.
            probed = new HashSet<string>();
            var present = new List<string>();
            var absent = new List<string>();
            foreach (var (layer, state) in Visuals.BundleVisuals.ProbeStates) {
                var key = layer + "/" + state;
                if (HasState(animator, layer, state)) { probed.Add(key); present.Add(key); } else absent.Add(key);
            }
            foreach (var parameter in Visuals.BundleVisuals.ProbeParameters) {
                // parameters is the name set taken from ProbePhainon's animator.
                if (parameters.Contains(parameter)) probed.Add("#" + parameter);
                else absent.Add("parameter '" + parameter + "'");
            }
            var summary = "Model: skill states present [" + string.Join(", ", present) + "]";
            if (absent.Count > 0) Log.Warning(summary + "; missing [" + string.Join(", ", absent) + "] (those skill animations stay off)");
            else Log.Info(summary + "; all skill states and rate parameters present");
        }

        private static bool HasState(Animator animator, string layerName, string state) {
            int layerIndex = animator.GetLayerIndex(layerName);
            // An unknown layer gives index -1 and false. Otherwise the state is tried both bare
            // and qualified, so ("Body", "Idle") checks the hashes of "Idle" and "Body.Idle".
            return layerIndex >= 0 && (animator.HasState(layerIndex, Animator.StringToHash(state))
                                    || animator.HasState(layerIndex, Animator.StringToHash(layerName + "." + state)));
        }

        // Builds the lobby display from the separate PhainonDisplay bundle
        // prefab. Returns null when the body model did not apply or no display
        // prefab is present.
        internal static GameObject TryCreateDisplay(GameObject bodyPrefab) {
            // Depends on Apply having run: the display shares its clamped scale, defaultSkin and
            // HasKhaslanaRig.
            if (!Applied) return null;
            if (!Asset.HasBundleAsset(DisplayPrefabName)) {
                Log.Info("Model: no " + DisplayPrefabName + " in " + "phainon.bundle" + "; keeping the Merc display");
                return null;
            }
            var displayAsset = Asset.LoadBundleAsset<GameObject>(DisplayPrefabName);
            if (!displayAsset) return null;

            // Cloned through PrefabAPI without network registration, so the bundle asset itself is
            // not changed.
            var display = PrefabAPI.InstantiateClone(displayAsset, DisplayPrefabName, false);
            display.transform.localScale = Vector3.one * ModelScale; // matching the union body
            // The ChildLocator may sit on a child; that GameObject, not the display root, hosts
            // the CharacterModel and the skin controller.
            var locator = display.GetComponentInChildren<ChildLocator>(true);
            if (!locator) {
                // The clone is destroyed at once, so nothing half-built is left behind.
                UnityEngine.Object.DestroyImmediate(display);
                Log.Error("Model: PhainonDisplay has no ChildLocator; keeping the Merc display");
                return null;
            }
            var host = locator.gameObject;
            Materials.ConvertAll(display);
            var characterModel = GetOrAdd<CharacterModel>(host);
            // Only the base Phainon entries are batched for the display.
            characterModel.baseRendererInfos = BuildRendererInfos(locator, out var names);
            characterModel.autoPopulateLightInfos = true;
            // Item displays belong on the body prefab only.
            characterModel.itemDisplayRuleSet = null;

            // With a Khaslana rig the display gets its own skin over its own
            // renderers; otherwise it reuses the body model's skins.
            var bodyModel = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            var bodySkinController = bodyModel.GetComponent<ModelSkinController>();
            var skinController = GetOrAdd<ModelSkinController>(host);
            string skinSource;
            // With the rig, the body skin's renderer infos include Khaslana meshes that the
            // display may lack, so the display gets its own skin from its own infos and reuses the
            // body skin's icon.
            if (HasKhaslanaRig) {
                var skin = Modules.Skins.CreateSkinDef("PhainonDefaultDisplay", "PHAINON_SKIN_DEFAULT_NAME",
                                                      defaultSkin ? defaultSkin.icon : null, characterModel.baseRendererInfos, host, null);
                skinController.skins = new[] { skin };
                skinSource = "own skin " + skin.name + " (the body skin also covers the KhaslanaRig)";
            } else {
                // Without the rig, the skins are shared, or the array is empty when the body has
                // no skin controller; each body renderer's path under the body model is then
                // looked up under the host, and paths that are not found are warned about.
                skinController.skins = bodySkinController ? bodySkinController.skins : new SkinDef[0];
                skinSource = "body skins";
                var missing = bodyModel.GetComponent<CharacterModel>().baseRendererInfos
                    .Select(info => Util.BuildPrefabTransformPath(bodyModel, info.renderer.transform, false, false))
                    .Where(path => !host.transform.Find(path)).ToList();
                if (missing.Count > 0)
                    Log.Warning("Model: PhainonDisplay lacks the body's renderer paths [" + string.Join(", ", missing) + "]; the lobby skin will not apply to them");
            }

            // Both components go on the display root, not on the ChildLocator host.
            GetOrAdd<Components.DisplayCombatIdle>(display);
            GetOrAdd<Components.DisplayLobbyIntro>(display);
            Log.Info("Model: display PhainonDisplay built (model '" + host.name + "', renderers [" + string.Join(", ", names) + "], " + (HasKhaslanaRig ? skinSource + ", " : "") +
                     "inCombat forced on for IdleCombat)");
            return display;
        }

        /// <summary>
        /// Keeps an authored component and its serialized settings, adding a new one only when none
        /// is found.
        /// </summary>
        private static T GetOrAdd<T>(GameObject gameObject) where T : Component {
            T component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Builds "a/b/t" from t upward, stopping below root; if root is not an ancestor, the path
        /// runs to the top of the hierarchy.
        /// </summary>
        private static string PathFrom(Transform root, Transform t) {
            string path = t.name;
            while (t.parent && t.parent != root) {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Index 0 (BodyMesh) is required by Apply's contract and the rest are optional; this order
        /// is the order of the renderer infos.
        /// </summary>
        internal static readonly string[] RendererEntries = { "BodyMesh", "CloakMesh", "FaceMesh", "HairMesh", "WeaponMesh", "WingsMesh", "SkillWeaponMesh", "SkillWingsMesh" };
        // Khaslana's rig meshes; the KhaslanaSkill* renderers are inactive but
        // listed so skins/overlays see every path.
        internal static readonly string[] KhaslanaRendererEntries = { "KhaslanaBodyMesh", "KhaslanaFaceMesh", "KhaslanaHairMesh", "KhaslanaWeaponMesh", "KhaslanaWingsMesh", "KhaslanaSkillWeaponMesh", "KhaslanaSkillWingsMesh" };
        // Phainon's wings prop and Khaslana's held sword, batched with the
        // model so skins and overlays reach them.
        internal static readonly string[] PropRendererEntries = { WingsPropMeshEntry, SoulscorchSwordMeshEntry };
        /// <summary>
        /// Checked on both rigs; a missing layer only produces a warning.
        /// </summary>
        private static readonly string[] ExpectedLayers = { "Body", "AimPitch", "AimYaw", "Gesture, Override", "FullBody, Override" };
        /// <summary>
        /// Body-layer states, checked on the Phainon rig only.
        /// </summary>
        private static readonly string[] ExpectedBodyStates = { "Idle", "Run", "Sprint", "Jump", "BonusJump" };
        /// <summary>
        /// Layer/state pairs, tagged "(vanilla)" in the warning; Impact is not in ExpectedLayers,
        /// so a missing Impact layer shows up only through this state.
        /// </summary>
        private static readonly (string layer, string state)[] VanillaStates = { ("Body", "AscendDescend"), ("AimPitch", "PitchControl"), ("AimYaw", "YawControl"), ("Impact", "LightImpact") };
        /// <summary>
        /// Checked on both rigs; on the Khaslana rig each one is also compared by type with
        /// animPhainon's.
        /// </summary>
        private static readonly string[] ExpectedParameters = {
            "isMoving", "turnAngle", "isGrounded", "mainRootPlaybackRate", "forwardSpeed", "rightSpeed", "upSpeed",
            "walkSpeed", "isSprinting", "aimPitchCycle", "aimYawCycle", "aimWeight", "inCombat"
        };
    }
}
