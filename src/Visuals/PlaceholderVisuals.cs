/*
 * Builds one shared FormVisuals table of stock Merc animation references, hitbox names, slash
 * effect prefabs and sound event names, and hands it out through Table. Build runs on the first
 * read of Table. ResolveRuntime runs once, on the first read after the entity state catalog and
 * the effect catalog both report available. It rewrites the hit effect in the same table and logs
 * diagnostics. DumpBody is a separate diagnostic that writes one body prefab's setup into a single
 * log entry, using Path for hierarchy names.
 */
using System.Linq;
using System.Text;
using EntityStates;
using EntityStates.Merc.Weapon;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;

namespace PhainonMod.Visuals {
    /// <summary>
    /// Stock Merc animations, hitbox names, slash effects and sounds used as placeholder
    /// visuals for Phainon's forms.
    /// </summary>
    internal static class PlaceholderVisuals {
        /// <summary>
        /// Animator layer used by every AnimRef in Build.
        /// </summary>
        private const string FullBody = "FullBody, Override";

        /// <summary>
        /// Playback rate parameter shared by all six light-swing AnimRefs, across both forms.
        /// </summary>
        private const string GroundLightRate = "GroundLight.playbackRate";

        /// <summary>Gesture layers replayed alongside the light attack animations (Additive first).</summary>
        private static readonly string[] GestureLayers = { "Gesture, Additive", "Gesture, Override" };

        /// <summary>
        /// Stays null until the first read of Table, and is never rebuilt after that.
        /// </summary>
        private static FormVisuals table;

        /// <summary>
        /// The visuals table, built on first use; the stock effects are resolved once both the
        /// entity state catalog and the effect catalog are available.
        /// </summary>
        internal static FormVisuals Table {
            get {
                // Build does not wait for the catalogs, so the prefab loads in Build happen on the
                // first read, whenever that is.
                if (table == null) {
                    table = Build();
                }

                // If either catalog is not ready, the unresolved table is returned and a later
                // read tries again. The flag is set before the call, so a ResolveRuntime that
                // throws is not attempted again.
                if (!runtimeResolved && EntityStateCatalog.availability.available && EffectCatalog.availability.available) {
                    runtimeResolved = true;
                    ResolveRuntime(table);
                }

                return table;
            }
        }

        /// <summary>
        /// Used in Build only when PhainonEffects.slashSwing is unset.
        /// </summary>
        internal const string SwingEffectKey = "RoR2/Base/Merc/MercSwordSlash.prefab";

        /// <summary>
        /// Used in Build only when PhainonEffects.slashHit is unset.
        /// </summary>
        internal const string HitEffectKey = "RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab";

        /// <summary>
        /// Set once and never cleared.
        /// </summary>
        private static bool runtimeResolved;

        /// <summary>
        /// Logs the stock Merc slash effects, keeps the hit effect only if it is a registered
        /// effect, and logs how the swing effect will be shown.
        /// </summary>
        private static void ResolveRuntime(FormVisuals visuals) {
            try {
                // A GroundLight2 is built only to read its configured prefabs. The try keeps a
                // failure here to a warning, so the hit effect check below still runs.
                var groundLight2 = new GroundLight2();
                Log.Info($"Visuals: Merc GroundLight2 config swing '{(groundLight2.swingEffectPrefab ? groundLight2.swingEffectPrefab.name : "<none>")}', " +
                         $"hit '{(groundLight2.hitEffectPrefab ? groundLight2.hitEffectPrefab.name : "<none>")}'.");
            } catch (System.Exception e) {
                Log.Warning("Visuals: could not read Merc GroundLight2's configured effects (diagnostic only): " + e.Message);
            }

            // The result is written back into the shared table, so later readers of Table get the
            // checked value, which may be null.
            visuals.slashHitEffect = EffectCheck.RegisteredOrNull(visuals.slashHitEffect, "Slash hit effect");
            var swing = visuals.slashSwingEffect;
            // The swing effect is labelled "EffectManager" when the effect catalog has an index
            // for it, "instantiated under the muzzle" when it has none, and "off" when it is null.
            Log.Info($"Visuals: swing effect {(swing ? swing.name : "<none>")} " +
                     $"({(swing ? EffectCatalog.FindEffectIndexFromPrefab(swing) != EffectIndex.Invalid ? "EffectManager" : "instantiated under the muzzle" : "off")}), " +
                     $"hit effect {(visuals.slashHitEffect ? visuals.slashHitEffect.name : "<none>")}.");
        }

        /// <summary>
        /// Only plain data and prefab loads happen here, with no catalog lookups, so this can run
        /// before the catalogs are available.
        /// </summary>
        private static FormVisuals Build() {
            var table = new FormVisuals();

            /* hitboxes ================================================================== */
            table.slashHitbox = "PhSlash";
            // Form 2 reuses the energy form hitboxes: Bloodthorn uses PhSlash and Soulscorch uses
            // PhSweep.
            table.sweepHitbox = "PhSweep";
            table.bloodthornHitbox = "PhSlash";
            table.soulscorchHitbox = "PhSweep";

            /* animations and stock timings: energy form ========================================== */
            table.slash1 = new AnimRef(FullBody, "GroundLight1", GroundLightRate, GestureLayers);
            table.slash2 = new AnimRef(FullBody, "GroundLight2", GroundLightRate, GestureLayers);
            // The sweep is the third light swing, so the three energy form attacks run
            // GroundLight1 to 3 in order.
            table.sweep = new AnimRef(FullBody, "GroundLight3", GroundLightRate, GestureLayers);
            table.dash = new AnimRef(FullBody, "AssaulterLoop");
            // Execute and stardeath both play the whirlwind clip, each scaled by its own Whirlwind
            // rate parameter.
            table.execute = new AnimRef(FullBody, "WhirlwindGround", "Whirlwind.playbackRate");
            table.transformStart = new AnimRef(FullBody, "Uppercut", "Uppercut.playbackRate");
            // With no playback rate parameter, this clip's speed is not scaled.
            table.formEnd = new AnimRef(FullBody, "UppercutExit");

            /* animations and stock timings: form 2 ============================================ */
            table.bloodthorn1 = new AnimRef(FullBody, "GroundLight1", GroundLightRate, GestureLayers);
            table.bloodthorn2 = new AnimRef(FullBody, "GroundLight2", GroundLightRate, GestureLayers);
            table.soulscorch = new AnimRef(FullBody, "GroundLight3", GroundLightRate, GestureLayers);
            // Like dash and formEnd, flares is not rate-scaled.
            table.flares = new AnimRef(FullBody, "EvisLoopExit");
            table.stardeath = new AnimRef(FullBody, "WhirlwindGround", "Whirlwind.playbackRate");
            table.finalHit = new AnimRef(FullBody, "Uppercut", "Uppercut.playbackRate");

            /* effects ============================================================================ */
            table.slashSwingEffect = PhainonEffects.slashSwing ? PhainonEffects.slashSwing : Asset.Load<GameObject>(SwingEffectKey);
            // The muzzle names match the clip names of the swings they go with.
            table.slash1Muzzle = "GroundLight1";
            table.slash2Muzzle = "GroundLight2";
            // A Unity object counts as false when it is unset or destroyed, and either case falls
            // back to the stock Merc prefab.
            table.slashHitEffect = PhainonEffects.slashHit ? PhainonEffects.slashHit : Asset.Load<GameObject>(HitEffectKey);

            /* sounds ============================================================================= */
            table.slashSwingSound = "Play_merc_sword_swing";
            table.slashHitSound = "Play_merc_sword_impact";

            return table;
        }

        /// <summary>
        /// Logs a body prefab's stats, state machines, skills, model, hitboxes, child locator,
        /// renderers, animator clips and hurtboxes.
        /// </summary>
        internal static void DumpBody(GameObject bodyPrefab) {
            // All sections go into one builder, so the dump appears as a single log entry.
            var text = new StringBuilder();
            text.AppendLine($"=== Body dump: {bodyPrefab.name} ===");

            var body = bodyPrefab.GetComponent<CharacterBody>();
            if (body) {
                text.AppendLine(
                    $"CharacterBody: HP {body.baseMaxHealth} (+{body.levelMaxHealth}), regen {body.baseRegen} (+{body.levelRegen}), " +
                    $"damage {body.baseDamage} (+{body.levelDamage}), armor {body.baseArmor} (+{body.levelArmor}), " +
                    $"move {body.baseMoveSpeed}, AS {body.baseAttackSpeed} (+{body.levelAttackSpeed}), crit {body.baseCrit}, " +
                    $"jumps {body.baseJumpCount}, jumpPower {body.baseJumpPower}, flags [{body.bodyFlags}], " +
                    $"tokens {body.baseNameToken}/{body.subtitleNameToken}");
            }

            text.AppendLine("EntityStateMachines:");
            // Lists every EntityStateMachine on the prefab root, with the type names of its
            // initial and main states.
            foreach (var machine in bodyPrefab.GetComponents<EntityStateMachine>()) {
                text.AppendLine($"  '{machine.customName}': initial {machine.initialStateType.typeName}, " +
                                $"main {machine.mainStateType.typeName}");
            }

            var networkStates = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStates) {
                text.AppendLine("NetworkStateMachine order: " +
                                string.Join(", ", networkStates.stateMachines.Select((m, i) => $"[{i}] {(m ? m.customName : "<null>")}")));
            }

            // Skills are listed only when a SkillLocator is present, and cover every GenericSkill
            // on the root.
            if (bodyPrefab.GetComponent<SkillLocator>()) {
                text.AppendLine("GenericSkills: " + string.Join(", ",
                    bodyPrefab.GetComponents<GenericSkill>().Select(s => s.skillName + "=" + (s.skillFamily ? s.skillFamily.name : "<no family>"))));
            }

            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            var modelRoot = modelLocator ? modelLocator.modelTransform : null;
            // Without a model, the partial dump is logged at Trace level, while a full dump goes
            // to Info at the end.
            if (!modelRoot) {
                text.AppendLine("No model transform.");
                Log.Trace(text.ToString());
                return;
            }

            text.AppendLine($"Model: {Path(bodyPrefab.transform, modelRoot)}, lossyScale {modelRoot.lossyScale}, " +
                            $"localRotation {modelRoot.localRotation.eulerAngles}");

            text.AppendLine("HitBoxGroups:");
            // Passing true includes inactive children, so disabled hitbox groups are listed too.
            foreach (var group in bodyPrefab.GetComponentsInChildren<HitBoxGroup>(true)) {
                text.AppendLine($"  '{group.groupName}' on {group.gameObject.name}:");
                // A null hitBoxes array is treated as empty.
                foreach (var box in group.hitBoxes ?? new HitBox[0]) {
                    if (!box) {
                        text.AppendLine("    <null>");
                        continue;
                    }

                    var t = box.transform;
                    // Hitbox paths are relative to the model root rather than to the body prefab.
                    text.AppendLine($"    {Path(modelRoot, t)}: localPos {t.localPosition}, localScale {t.localScale}, lossyScale {t.lossyScale}");
                }
            }

            var locator = modelRoot.GetComponent<ChildLocator>();
            if (locator) {
                text.AppendLine($"ChildLocator ({locator.Count}): " + string.Join(", ", locator.transformPairs.Select(p => p.name)));
            }

            var characterModel = modelRoot.GetComponent<CharacterModel>();
            if (characterModel) {
                text.AppendLine("CharacterModel.baseRendererInfos: " + string.Join(", ",
                    characterModel.baseRendererInfos.Select(r => (r.renderer ? r.renderer.name : "<null>") + "(" + (r.defaultMaterial ? r.defaultMaterial.name : "-") + ")")));
            }

            // modelLocator cannot be null here, because modelRoot was non-null and it could only
            // come from modelLocator.
            var animator = modelLocator.forcedAnimatorAtStart ? modelLocator.forcedAnimatorAtStart : modelRoot.GetComponent<Animator>();
            if (animator && animator.runtimeAnimatorController) {
                var clips = animator.runtimeAnimatorController.animationClips;
                text.AppendLine($"Animator controller '{animator.runtimeAnimatorController.name}', {clips.Length} clips " +
                                "(layer and state names are not readable from a RuntimeAnimatorController; see EntityStates.Merc.*): " +
                                string.Join(", ", clips.Select(c => c ? c.name : "<null>").Distinct()));
            }

            var hurtboxGroup = modelRoot.GetComponent<HurtBoxGroup>();
            if (hurtboxGroup) {
                text.AppendLine($"HurtBoxGroup: {hurtboxGroup.hurtBoxes.Length} hurtboxes, main " + (hurtboxGroup.mainHurtBox ? hurtboxGroup.mainHurtBox.name : "<null>"));
            }

            Log.Info(text.ToString());
        }

        /// <summary>Hierarchy path of t up to, but not including, root.</summary>
        private static string Path(Transform root, Transform t) {
            var result = t.name;
            // Stops at root or at the hierarchy top. For example, t at Model/Arm/Hand with root
            // Model gives "Arm/Hand". If root is not an ancestor of t, the path runs up to the
            // topmost transform.
            while (t.parent && t.parent != root) {
                t = t.parent;
                result = t.name + "/" + result;
            }

            return result;
        }
    }
}
