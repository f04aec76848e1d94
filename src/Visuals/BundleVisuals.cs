/*
 * Builds the visual tables for two rigs, animPhainon and animKhaslana, from fixed skill-state
 * lists checked against PhainonModel's probes of each animator asset. Each local Skill call turns
 * a present state into an AnimRef that carries its rate float, its extra Gesture layer and its
 * clip name, and turns an absent state into a default AnimRef. Table and KhaslanaTable build once
 * and then keep the cached table, so the probes must be answered before the first read. Sound
 * fields are copied from PlaceholderVisuals on every read. The Probe properties list the
 * layer/state pairs and float names the probe needs to check.
 */
using System.Linq;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// animPhainon state table and builder. The asset's FullBody layer holds flat state names, so the
    /// play string is the bare state. Gestured states also play on the Gesture layer when the asset has
    /// them there. Build() logs every resolved state and everything missing.
    /// </summary>
    internal static class BundleVisuals
    {
        /// <summary>
        /// Muzzle name given to both slash1Muzzle and slash2Muzzle in both tables.
        /// </summary>
        internal const string SlashMuzzle = "MuzzleSlash";

        /// <summary>
        /// Every skill state plays on FullBody; only gestured animPhainon states also get Gesture.
        /// </summary>
        internal const string FullBody = "FullBody, Override";
        internal const string Gesture = "Gesture, Override";

        /// <summary>Resting state a released layer returns to.</summary>
        internal const string EmptyState = "Empty";

        /// <summary>Preferred resting state when the layer has it.</summary>
        internal const string BufferEmptyState = "BufferEmpty";

        /// <summary>
        /// Single-element layer list handed to each AnimRef whose gestured state exists on the
        /// Gesture layer.
        /// </summary>
        private static readonly string[] GestureLayers = { Gesture };

        /// <summary>(state, clip, gestured, holds last pose) for every animPhainon skill state.</summary>
        private static readonly (string, string, bool, bool)[] SkillStates =
        {
            ("Slash1", "PhainonSlash1", true, false), ("Slash2", "PhainonSlash2", true, false),
            ("SlashBack", "PhainonSlashBack", true, false), ("Slash1Chain", "PhainonSlash1Chain", true, false),
            ("Sweep", "PhainonSweep", true, false),
            ("Dash", "PhainonDash", false, false), ("Execute", "PhainonExecute", false, false),
            ("TransformStart", "PhainonTransformStart", false, true), ("FormEnd", "PhainonFormEnd", false, true),
            ("StageEntrance", "PhainonStageEntrance", false, true),
        };

        /// <summary>
        /// Lists 20 pairs: the ten skill states on FullBody, the five gestured ones (Slash1,
        /// Slash2, SlashBack, Slash1Chain, Sweep) again on Gesture, both resting states on both
        /// layers, and Body/IdleCombat.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<(string, string)> ProbeStates
        {
            get
            {
                return SkillStates.Select(s => (FullBody, s.Item1))
                    .Concat(SkillStates.Where(s => s.Item3).Select(s => (Gesture, s.Item1)))
                    .Concat(new[] { (FullBody, EmptyState), (Gesture, EmptyState), (FullBody, BufferEmptyState), (Gesture, BufferEmptyState), ("Body", "IdleCombat") });
            }
        }

        /// <summary>
        /// One rate float per skill state, whether or not Build ends up using that state.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<string> ProbeParameters
        {
            get { return SkillStates.Select(s => RateParam(s.Item1)); }
        }

        /// <summary>Name of the float parameter that scales a state's playback speed.</summary>
        internal static string RateParam(string state)
        {
            // For example "Sweep" gives "Sweep.playbackRate".
            return state + ".playbackRate";
        }

        /// <summary>
        /// Lists 25 pairs: ten Khaslana skill states on FullBody only, four resting-state pairs,
        /// the two aim-layer controls and nine Body locomotion states.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<(string, string)> KhaslanaProbeStates
        {
            get
            {
                return KhaslanaSkillStates.Select(s => (FullBody, s.Item1))
                    .Concat(new[] { (FullBody, EmptyState), (FullBody, BufferEmptyState), (Gesture, EmptyState), (Gesture, BufferEmptyState), ("AimPitch", "PitchControl"), ("AimYaw", "YawControl") })
                    .Concat(KhaslanaBodyStates.Select(s => ("Body", s)));
            }
        }

        internal static System.Collections.Generic.IEnumerable<string> KhaslanaProbeParameters
        {
            get { return KhaslanaSkillStates.Select(s => RateParam(s.Item1)); }
        }

        /// <summary>(state, clip, holds last pose) for every animKhaslana skill state.</summary>
        private static readonly (string, string, bool)[] KhaslanaSkillStates =
        {
            ("TransformReveal", "KhaslanaTransformReveal", true),
            ("Bloodthorn1", "KhaslanaBloodthorn1", false), ("Bloodthorn2", "KhaslanaBloodthorn2", false),
            ("Soulscorch", "KhaslanaSoulscorch", false), ("FlaresArrive", "KhaslanaFlaresArrive", false),
            ("VerdictReady", "KhaslanaVerdictReady", true), ("VerdictLoop", "KhaslanaVerdictLoop", true),
            ("FinalHit", "KhaslanaFinalHit", true),
            ("BraceReady", "KhaslanaBraceReady", true), ("BraceLoop", "KhaslanaBraceLoop", true),
        };

        /// <summary>Full-body idle/locomotion states probed on the Body layer.</summary>
        private static readonly string[] KhaslanaBodyStates =
            { "Idle", "IdleCombat", "Run", "Sprint", "Jump", "BonusJump", "AscendDescend", "Hurt1", "Hurt2" };

        /// <summary>animPhainon table, built on first use; sounds are refreshed from the placeholders on
        /// every access.</summary>
        internal static FormVisuals Table
        {
            get
            {
                // The table is built only once. A state that the probe did not report as present
                // at this point stays off for the rest of the session.
                if (table == null) table = Build();
                // Runs on every read, so the cached table always carries the current placeholder
                // sounds.
                CopyPlaceholderSounds(table);
                return table;
            }
        }
        private static FormVisuals table;

        internal static FormVisuals KhaslanaTable
        {
            get
            {
                if (khaslanaTable == null) khaslanaTable = BuildKhaslana();
                CopyPlaceholderSounds(khaslanaTable);
                return khaslanaTable;
            }
        }
        private static FormVisuals khaslanaTable;

        /// <summary>Sounds always come from <see cref="PlaceholderVisuals"/>.</summary>
        private static void CopyPlaceholderSounds(FormVisuals visuals)
        {
            var p = PlaceholderVisuals.Table;
            visuals.slashSwingSound = p.slashSwingSound;
            visuals.slashHitSound = p.slashHitSound;
        }

        private static string SoundNote()
        {
            // Only feeds the log text. The table's sound fields come from CopyPlaceholderSounds
            // either way.
            return PhainonMod.Modules.PhainonSounds.BankLoaded
                ? "PhainonBank cues (Merc sounds unused)"
                : "Merc sounds (no PhainonBank)";
        }

        private static GameObject EffectOr(GameObject clone, GameObject placeholder)
        {
            // Uses UnityEngine.Object's bool conversion, so a null or destroyed clone both fall
            // back to the placeholder.
            return clone ? clone : placeholder;
        }

        private static FormVisuals Build()
        {
            var resolved = new System.Collections.Generic.List<string>();
            var missing = new System.Collections.Generic.List<string>();

            // Local function that appends to the resolved and missing lists, which the summary log
            // reads once all fields are set.
            AnimRef Skill(string state)
            {
                // First throws if the name is absent from SkillStates, so every caller must pass a
                // name from that table.
                var (state2, clipName, gestured, holds) = SkillStates.First(s => s.Item1 == state);
                // An absent state yields a default AnimRef and is listed under "not in
                // animPhainon".
                if (!Has(FullBody, state2)) { missing.Add(state2); return default; }
                var rate = RateParam(state2);
                // Only a definite false from the probe drops the rate float. The state then still
                // plays, with its rate left null.
                if (PhainonModel.ProbeHasParameter(rate) == false)
                {
                    // Safety net only: without the float the clip still plays, unscaled.
                    Log.Warning("Visuals: animPhainon has state " + state2 + " but no float '" + rate + "'; playing it unscaled");
                    rate = null;
                }
                // Adds the Gesture layer only when the state is flagged as gestured and the probe
                // also finds it on Gesture.
                var gestures = gestured && Has(Gesture, state2) ? GestureLayers : null;
                resolved.Add(state2 + (gestures != null ? "(+Gesture)" : ""));
                return new AnimRef(FullBody, state2, rate, gestures, clipName, holds);
            }

            // SlashBack is resolved first because it decides two fields. When it exists, slash2
            // plays SlashBack, Slash2 is never probed and Slash1Chain is resolved. Without it,
            // slash2 tries Slash2 and slash1Chain stays default.
            var slashBack = Skill("SlashBack");
            var table = new FormVisuals
            {
                slashHitbox = "PhSlash",
                sweepHitbox = "PhSweep",
                bloodthornHitbox = "PhSlash",
                soulscorchHitbox = "PhSweep",
                slash1 = Skill("Slash1"),
                slash2 = slashBack.IsValid ? slashBack : Skill("Slash2"),    // label probe fallback
                slash1Chain = slashBack.IsValid ? Skill("Slash1Chain") : default,
                sweep = Skill("Sweep"),
                dash = Skill("Dash"),
                execute = Skill("Execute"),
                transformStart = Skill("TransformStart"),
                formEnd = Skill("FormEnd"),
                stageEntrance = Skill("StageEntrance"),
                transformReveal = default,    // absent from animPhainon; the Khaslana table carries it
                slash1Muzzle = SlashMuzzle,
                slash2Muzzle = SlashMuzzle,
                slashSwingEffect = EffectOr(PhainonEffects.slashSwing, PlaceholderVisuals.Table.slashSwingEffect),
                slashHitEffect = EffectOr(PhainonEffects.slashHit, PlaceholderVisuals.Table.slashHitEffect),
                slashRibbon = PhainonEffects.slashRibbon != null,
            };
            // One summary line: resolved states with their "(+Gesture)" marks, missing states,
            // each layer's release state, clip-data count, Khaslana status, effect names and sound
            // source.
            Log.Info("Visuals: bundle rig table, skill states [" + string.Join(", ", resolved) + "]" +
                     (missing.Count > 0 ? ", not in animPhainon [" + string.Join(", ", missing) + "] (off)" : "") +
                     "; release states [" + string.Join(", ", ReleaseStates(Has)) + "]; " +
                     "clip data " + (ClipData.Loaded ? ClipData.Count.ToString() + " clips" : "missing (fallback timings)") + "; " +
                     (PhainonModel.HasKhaslanaRig ? "Khaslana refs on animKhaslana (KhaslanaTable)" : "Khaslana refs off (no KhaslanaRig)") + "; " +
                     "effects " + (table.slashRibbon ? "blade ribbon (" + PhainonEffects.slashRibbonKind + ")" : NameOf(table.slashSwingEffect)) +
                     "/" + NameOf(table.slashHitEffect) + ", " + SoundNote() + ", muzzle " + SlashMuzzle);
            return table;
        }

        private static string NameOf(GameObject prefab)
        {
            return prefab ? prefab.name : "<none>";
        }

        private static FormVisuals BuildKhaslana()
        {
            var resolved = new System.Collections.Generic.List<string>();
            var missing = new System.Collections.Generic.List<string>();

            // Same resolution as Build's Skill, but checked against the animKhaslana probes and
            // never given a Gesture layer.
            AnimRef Skill(string state)
            {
                var (state2, clipName, holds) = KhaslanaSkillStates.First(s => s.Item1 == state);
                if (!HasKhaslana(FullBody, state2)) { missing.Add(state2); return default; }
                var rate = RateParam(state2);
                if (PhainonModel.ProbeHasKhaslanaParameter(rate) == false)
                {
                    // Safety net only (see Build()): missing float plays the state unscaled.
                    Log.Warning("Visuals: animKhaslana has state " + state2 + " but no float '" + rate + "'; playing it unscaled");
                    rate = null;
                }
                // ClipData is read here only to label the log line. A missing entry shows as "(no
                // clip data)", and a hide flag shows as "(weapon hide)".
                var clip = ClipData.TryGet(clipName, out var clipInfo) ? clipInfo : null;
                resolved.Add(state2 + (holds ? "(holds)" : "") + (clip == null ? "(no clip data)" : clip.hideWeapon ? "(weapon hide)" : ""));
                return new AnimRef(FullBody, state2, rate, null, clipName, holds);
            }

            // Each Bloodthorn state is probed once, and the same AnimRef fills both the generic
            // slash field and the bloodthorn field.
            var bloodthorn1 = Skill("Bloodthorn1");
            var bloodthorn2 = Skill("Bloodthorn2");
            var table = new FormVisuals
            {
                slashHitbox = "PhSlash",
                sweepHitbox = "PhSweep",
                bloodthornHitbox = "PhSlash",
                soulscorchHitbox = "PhSweep",
                slash1 = bloodthorn1,
                slash2 = bloodthorn2,
                transformReveal = Skill("TransformReveal"),
                bloodthorn1 = bloodthorn1,
                bloodthorn2 = bloodthorn2,
                soulscorch = Skill("Soulscorch"),
                flares = Skill("FlaresArrive"),
                stardeath = Skill("VerdictReady"),
                stardeathLoop = Skill("VerdictLoop"),
                finalHit = Skill("FinalHit"),
                braceReady = Skill("BraceReady"),
                braceLoop = Skill("BraceLoop"),
                slash1Muzzle = SlashMuzzle,
                slash2Muzzle = SlashMuzzle,
                slashSwingEffect = EffectOr(PhainonEffects.khaslanaSwing, PlaceholderVisuals.Table.slashSwingEffect),
                slashHitEffect = EffectOr(PhainonEffects.khaslanaHit, PlaceholderVisuals.Table.slashHitEffect),
                slashRibbon = PhainonEffects.slashRibbon != null,
            };
            Log.Info("Visuals: Khaslana table (animKhaslana), skill states [" + string.Join(", ", resolved) + "]" +
                     (missing.Count > 0 ? ", not in animKhaslana [" + string.Join(", ", missing) + "] (off)" : "") +
                     "; release states [" + string.Join(", ", ReleaseStates(HasKhaslana)) + "]; " +
                     "slash1/slash2 = Bloodthorn1/Bloodthorn2; " +
                     "effects " + (table.slashRibbon ? "blade ribbon (" + PhainonEffects.slashRibbonKind + ")" : NameOf(table.slashSwingEffect)) +
                     "/" + NameOf(table.slashHitEffect) + ", " + SoundNote() + ", muzzle " + SlashMuzzle);
            return table;
        }

        /// <summary>
        /// Counts a state as present only when the probe result is exactly true.
        /// </summary>
        private static bool Has(string layer, string state)
        {
            return PhainonModel.ProbeHasState(layer, state) == true;
        }

        private static bool HasKhaslana(string layer, string state)
        {
            return PhainonModel.ProbeHasKhaslanaState(layer, state) == true;
        }

        /// <summary>
        /// Resolves against the animPhainon probe only. For animKhaslana,
        /// ReleaseStates(HasKhaslana) covers only the log text.
        /// </summary>
        internal static string ReleaseState(string layer)
        {
            return ReleaseState(layer, Has);
        }

        private static string ReleaseState(string layer, System.Func<string, string, bool> has)
        {
            if (has(layer, BufferEmptyState)) return BufferEmptyState;
            return has(layer, EmptyState) ? EmptyState : null;
        }

        /// <summary>Release resting state using a live Animator's state hash table.</summary>
        internal static string ReleaseStateOn(Animator animator, string layerName)
        {
            // Gives -1 when the animator is null or destroyed, or when Unity's GetLayerIndex does
            // not know the layer name.
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            // Tries the bare state hash, then the layer-qualified hash such as "Gesture,
            // Override.Empty", so both naming forms are found.
            bool HasLive(string state)
            {
                return animator.HasState(layer, Animator.StringToHash(state))
                       || animator.HasState(layer, Animator.StringToHash(layerName + "." + state));
            }
            // This guard runs before any HasLive call, so HasLive never touches a missing animator
            // or a negative layer.
            if (layer < 0) return null;
            if (HasLive(BufferEmptyState)) return BufferEmptyState;
            return HasLive(EmptyState) ? EmptyState : null;
        }

        private static System.Collections.Generic.IEnumerable<string> ReleaseStates(System.Func<string, string, bool> has)
        {
            return new[] { FullBody, Gesture }.Select(layer => layer + "/" + (ReleaseState(layer, has) ?? "<none>"));
        }
    }
}
