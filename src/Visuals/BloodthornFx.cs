/*
 * Builds and tunes the visual effects for the Bloodthorn Ferry, then spawns them. Build is the
 * entry point: it makes two additive wind-up layers (core and arcs) whose materials share a
 * code-filled gold remap ramp, and registers an inactive charge template as an EffectDef. On the
 * cloned blast core it then switches particle renderers by name-prefix rules, moves the donut
 * materials to an alpha-blended Cloud Remap setup, and records each recoloured tint. ApplyTuning
 * is called last in Build and can be called again after the static tuning fields change; it
 * refills the ramp in place, rewrites the gains and rescales the tints from their recorded
 * baselines. The spawn methods pass the templates to EffectManager, and CasterFlash flashes the
 * cameras that follow the caster.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhainonMod.Components;
using RoR2;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// The Bloodthorn Ferry's own effects: the blast core (a recoloured clone with its donut ring
    /// made see-through on the "Hopoo Games/FX/Cloud Remap" shader) and the charge (a template
    /// EffectDef with code-built additive layers on a gold ramp).
    /// </summary>
    internal static class BloodthornFx
    {
        /// <summary>
        /// Used both as the charge template's GameObject name and as its entry name in the mod's
        /// effect list.
        /// </summary>
        internal const string ChargeName = "PhainonBloodthornCharge";
        /// <summary>
        /// A floor for the wind-up materials' render queue: AdditiveFrom raises a lower queue to
        /// this value and never lowers a higher one.
        /// </summary>
        internal const int AdditiveQueue = 3010;
        /// <summary>
        /// The charge template from BuildTemplate, or null when that step threw; SpawnCharge then
        /// does nothing.
        /// </summary>
        internal static GameObject charge;
        /// <summary>
        /// The wind-up's core layer, or null when the flare texture or its material was missing.
        /// </summary>
        internal static FxSprite core;
        /// <summary>
        /// The arcs layer's material; the arcs sprite itself is not kept. When it is null the
        /// summary reports the arcs as off.
        /// </summary>
        internal static Material arcMaterial;
        /// <summary>
        /// Inactive, scene-persistent parent of every template, created on the first BuildTemplate
        /// call.
        /// </summary>
        private static GameObject holder;
        /// <summary>
        /// Cache behind CentredQuad.
        /// </summary>
        private static Mesh centredQuad;
        /// <summary>
        /// Name prefix of the core material preferred as the source of the Cloud Remap shader in
        /// SeeThroughCore.
        /// </summary>
        private const string CoreShaderSource = "matVoidCrabAntiMatterParticleSphere";
        /// <summary>
        /// When the donut's _RemapTex has this name, the reports describe its alpha with
        /// CoreRampAlpha; any other ramp is reported as unknown. Both constants only feed report
        /// text.
        /// </summary>
        private const string CoreRampName = "texRampMatterAntimatter";
        private const string CoreRampAlpha = "alpha 0 below index ~0.36, 1 above (bundle dump)";
        /// <summary>
        /// Created once by the GoldRamp getter and afterwards refilled in place, so every material
        /// holding it picks up ramp tuning without being rebound.
        /// </summary>
        private static Texture2D goldRamp;
        /// <summary>
        /// Used twice: as the U where the ramp reaches full gold, and as the weight of the soft
        /// body in Profile.
        /// </summary>
        internal const float StrokeBody = 0.3f;
        /// <summary>
        /// The U where the ramp's fade-in ends, and the half-width of the sharp centre line in
        /// Profile.
        /// </summary>
        internal const float StrokeCore = 0.12f;

        // -------- tuning

        internal static float CoreScale = 1f;
        /// <summary>
        /// Multiplies the RGB of every recorded core tint; ApplyTints clamps it at 0 but sets no
        /// upper limit.
        /// </summary>
        internal static float CoreBrightness = 0.3f;
        /// <summary>
        /// Multiplies the alpha of alpha-blended core tints only, clamped to 0..1. Both values take
        /// effect only through ApplyTuning.
        /// </summary>
        internal static float CoreOpacity = 0.4f;
        /// <summary>
        /// Prefix to drawn-or-not rules for the core's particle systems, starting with every prefix
        /// in PhainonEffects.BloodthornCoreOff turned off.
        /// </summary>
        internal static readonly Dictionary<string, bool> CoreParts = DefaultCoreParts();
        internal static float ChargeScale = 1f;
        internal static float ChargeIntensity = 1f;
        internal static float DevTimeScale = 1f;
        /// <summary>
        /// Written to _Boost and _AlphaBoost on every wind-up material by ApplyTuning.
        /// </summary>
        internal static float AdditiveBoost = 1f;
        internal static float AdditiveAlphaBoost = 0.5f;
        /// <summary>
        /// Start of the hot band along the ramp's U; FillGoldRamp clamps it to 0.35..0.98.
        /// </summary>
        internal static float RampHotStart = 0.86f;
        /// <summary>
        /// The ramp's stops, from low to high U: deep amber, flat gold, then hot pale gold blending
        /// to white.
        /// </summary>
        internal static Color RampDeep = new Color(0.42f, 0.3f, 0.04f);
        internal static Color RampGold = new Color(1f, 0.82f, 0.32f);
        internal static Color RampHot = new Color(1f, 0.94f, 0.72f);
        /// <summary>
        /// Read only when the template is built; the template destroys itself 0.25 s after this.
        /// </summary>
        internal static float ChargeLife = 0.3f;
        internal static int ArcCount = 4;
        internal static float ArcLength = 0.9f;
        internal static float ArcWidth = 0.2f;
        internal static int ArcSegments = 10;
        internal static float ArcJitter = 0.12f;
        internal static float ArcReroll = 0.035f;
        internal static float ArcCrawl = 0.6f;
        internal static float ArcTilt = 18f;
        internal static Color ArcTint = new Color(1f, 1f, 1f, 1f);
        internal static float ChargeCoreFrom = 0.3f;
        internal static float ChargeCoreTo = 1.3f;
        internal static Color ChargeCoreTint = new Color(1f, 0.97f, 0.85f, 1f);
        internal static Color ChargeLightColor = new Color(1f, 0.82f, 0.32f);
        internal static float ChargeLightIntensity = 3f;
        internal static float ChargeLightRange = 0.8f;
        internal static float BlastSwordPoint = 0.5f;
        internal static bool CasterFlashOn = true;   // the Effects tab's Caster Flash toggle
        internal static Color CasterFlashColor = new Color(1f, 0.92f, 0.65f);   // pale warm gold
        /// <summary>
        /// These values go straight to ScreenFlash.PlayOn; only CasterFlashOn is checked here.
        /// </summary>
        internal static float CasterFlashPeak = 0.2f;
        internal static float CasterFlashRampIn = 0.02f;
        internal static float CasterFlashHold = 0.03f;
        internal static float CasterFlashFade = 0.14f;
        internal static float CasterFlashHdr = 1f;

        /// <summary>
        /// Filled at the end of Build and logged.
        /// </summary>
        internal static string summary = "not built";
        /// <summary>
        /// Every material AdditiveFrom made. The first one sets basisGains, and ApplyTuning
        /// rewrites the gains on all of them.
        /// </summary>
        private static readonly List<Material> windUpMaterials = new List<Material>();
        /// <summary>The "_Boost x _AlphaBoost" pair on hand, for the build summary.</summary>
        private static string basisGains = "?";
        /// <summary>
        /// One entry per tint property on each core material, filled by CollectTints and rescaled
        /// by ApplyTints.
        /// </summary>
        private static readonly List<Tint> coreTints = new List<Tint>();
        /// <summary>
        /// The short and the long account of the donut conversion, both written by SeeThroughCore.
        /// </summary>
        private static string coreNote = "not converted";
        private static string coreDetail = "not converted";
        /// <summary>
        /// What InstallCoreParts reported, shown in the summary.
        /// </summary>
        private static string partsNote = "not set";
        /// <summary>
        /// Names of the Build steps that threw, cleared at the start of each Build.
        /// </summary>
        private static readonly List<string> failed = new List<string>();
        /// <summary>
        /// Ordinal, case-sensitive name prefixes of the core materials that SeeThroughCore
        /// converts.
        /// </summary>
        private static readonly string[] CoreSeeThroughMaterials = new[] {
            "matVoidCrabAntiMatterParticleDonut",
        };
        /// <summary>The Cloud Remap shader's float toggles and the keyword each one drives.</summary>
        private static readonly Dictionary<string, string> CloudRemapToggles = new Dictionary<string, string>(StringComparer.Ordinal) {
            { "_DisableRemapOn", "DISABLEREMAP" }, { "_UseUV1On", "USE_UV1" }, { "_FadeCloseOn", "FADECLOSE" },
            { "_CloudsOn", "USE_CLOUDS" }, { "_CloudOffsetOn", "CLOUDOFFSET" }, { "_VertexColorOn", "VERTEXCOLOR" },
            { "_VertexAlphaOn", "VERTEXALPHA" }, { "_CalcTextureAlphaOn", "CALCTEXTUREALPHA" }, { "_VertexOffsetOn", "VERTEXOFFSET" },
            { "_FresnelOn", "FRESNEL" }, { "_SkyboxOnly", "SKYBOX_ONLY" },
        };
        /// <summary>
        /// Messages WarnOnce has already logged, so a rebuild does not repeat them.
        /// </summary>
        private static readonly HashSet<string> warned = new HashSet<string>();

        // fades: the material renders alpha-blended, so CoreOpacity scales the colour's alpha
        private struct Tint { internal Material material; internal int property; internal Color recoloured; internal bool fades; }

        // -------- the core's body parts

        private static Dictionary<string, bool> DefaultCoreParts()
        {
            // With a case-insensitive comparer, rules differing only in letter case collapse into
            // one entry.
            var defaults = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // Every default rule turns its part off; all other names stay drawn.
            foreach (string part in PhainonEffects.BloodthornCoreOff) defaults[part] = false;
            return defaults;
        }
        /// <summary>
        /// Refills the shared readonly dictionary in place, so code holding the same instance sees
        /// the defaults again.
        /// </summary>
        internal static void ResetCoreParts() { CoreParts.Clear(); foreach (KeyValuePair<string, bool> pair in DefaultCoreParts()) CoreParts[pair.Key] = pair.Value; }
        /// <summary>
        /// Whether a body part draws, by particle system name. Prefix rules, the longest prefix
        /// wins; an unlisted name draws.
        /// </summary>
        internal static bool CorePartDrawn(string childName) { bool drawn = true; int best = -1; foreach (KeyValuePair<string, bool> pair in CoreParts) if (pair.Key.Length > best && (childName ?? "").StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase)) { best = pair.Key.Length; drawn = pair.Value; } return drawn; }
        /// <summary>
        /// Switches every particle system renderer below the root on or off by its own name.
        /// </summary>
        internal static void ApplyCoreParts(ParticleSystemRenderer[] renderers, Transform root)
        {
            // The array may include renderers on inactive objects.
            foreach (ParticleSystemRenderer renderer in renderers)
            {
                // Destroyed entries and any renderer on the root itself are skipped, so the root
                // is never switched.
                if (!renderer || renderer.transform == root) continue;
                // Sets enabled in both directions, so running it after a rule change turns
                // earlier-hidden parts back on.
                renderer.enabled = CorePartDrawn(renderer.gameObject.name);
            }
        }

        /// <summary>The configured part rules for the summary line.</summary>
        internal static string CorePartRules()
        {
            // An empty rule set reads as "none" rather than an empty list.
            if (CoreParts.Count == 0) return "none";
            return string.Join(", ", CoreParts.Select(p => "'" + p.Key + "' " + (p.Value ? "on" : "off")));
        }
        /// <summary>
        /// The clone's particle renderers for the summary line, each with whether it draws, then the
        /// rules and the renderers inactive in the prefab.
        /// </summary>
        internal static string CorePartsNote(GameObject clone)
        {
            // A missing clone gives a fixed note instead of a part list.
            if (!clone) return "no core clone";
            List<string> drawn = new List<string>();
            List<string> removed = new List<string>();
            // Passing true includes renderers on inactive objects, so they can be listed
            // separately.
            foreach (ParticleSystemRenderer renderer in clone.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                if (!renderer || renderer.transform == clone.transform) continue;
                string name = renderer.gameObject.name;
                // activeSelf looks only at the object's own flag. Inactive parts are reported
                // without a rule state.
                if (!renderer.gameObject.activeSelf) { removed.Add("'" + name + "'"); continue; }
                drawn.Add("'" + name + "' " + (CorePartDrawn(name) ? "on" : "off"));
            }
            // "per spawn" in the note reflects that the rules also go to the BloodthornCoreParts
            // component added in InstallCoreParts.
            return "parts " + string.Join(", ", drawn) + " (rules " + CorePartRules() + ", per spawn)" +
                   (removed.Count > 0 ? "; inactive in the prefab: " + string.Join(", ", removed) : "");
        }
        /// <summary>The shared quad built in code (one square centred on the origin, UVs 0..1).</summary>
        internal static Mesh CentredQuad => centredQuad ? centredQuad : centredQuad = BuildQuad("PhainonFxQuadCentred");

        private static Mesh BuildQuad(string name)
        {
            // HideAndDontSave keeps the mesh out of the hierarchy and out of scene unloads.
            Mesh m = new Mesh { name = name, hideFlags = HideFlags.HideAndDontSave };
            // A unit square in the XY plane, centred on the origin.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            // White vertex colours, so the vertices add no tint of their own.
            m.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            // The normals face -Z.
            m.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            // Two triangles winding clockwise as seen from -Z, which matches the normals.
            m.triangles = new[] { 0, 3, 2, 0, 2, 1 };
            return m;
        }

        // -------- the build --------

        /// <summary>
        /// Builds the charge layers and EffectDef, installs the core's parts, makes the donut
        /// see-through, collects the core's tints and applies the tuning; each step is guarded so one
        /// failure doesn't hide the rest. The outcome lands in `summary`.
        /// </summary>
        internal static void Build()
        {
            // Cleared first so the summary lists only this build's failures.
            failed.Clear();
            // Null when the flare texture is missing or no material could be built; the summary
            // then shows the core as off.
            core = Layer("charge core", () => AdditiveFrom("texPhainonFxCore", PhainonMod.Components.CinematicFx.FlareTexture));
            // The arcs sample a 64x16 line texture made in code.
            FxSprite arcs = Layer("charge arcs", () => AdditiveFrom("texPhainonFxLine",
                                                                     LineTexture(64, 16)));
            arcMaterial = arcs?.material;
            // A throw here leaves charge null and adds "charge EffectDef" to failed.
            charge = Guard("charge EffectDef", () => BuildTemplate(ChargeName, ChargeLife, typeof(BloodthornChargeFx)));
            // These steps return "" only because Guard needs a reference result. SeeThroughCore
            // must run before CollectTints, because its 5/10 blend is what marks the donut's tints
            // as fading. ApplyTuning runs last so the ramp, gains and tints follow the current
            // tuning.
            Guard("core parts", () => { partsNote = InstallCoreParts(); return ""; });
            Guard("core see-through", () => { SeeThroughCore(); return ""; });
            Guard("blast tints", () => { CollectTints(coreTints, "bloodthornCore"); return ""; });
            Guard("tuning", () => { ApplyTuning(); return ""; });
            if (PhainonEffects.bloodthornCore) Log.Info($"Effects: {PhainonEffects.bloodthornCore.name} see-through (CoreOpacity {CoreOpacity:0.##}): {coreDetail}; " +
                     "alpha x CoreOpacity on " + FadingNames(coreTints));

            // Every value in the summary is read after all steps have run, including those that
            // failed.
            summary = "blast at the blade [core " + BlastLayer(PhainonEffects.bloodthornCore, "bloodthornCore", CoreScale) + "; " + partsNote + "]; " +
                      $"charge {Describe(charge)} [{ArcCount} arcs {(arcMaterial ? "on" : "off")}, core {On(core)}; " +
                      $"gold ramp (hot from {RampHotStart:0.##}), _Boost {AdditiveBoost:0.##}, _AlphaBoost {AdditiveAlphaBoost:0.##} (basis {basisGains})]" +
                      (failed.Count > 0 ? "; failed: " + string.Join(", ", failed) : "");
            Log.Info("Effects: Bloodthorn Ferry built (" + summary + ")");
        }

        /// <summary>Runs one builder; any throw is logged, the step is skipped, and 'failed' names it.</summary>
        private static T Guard<T>(string what, Func<T> build) where T : class
        {
            // A throw is swallowed: the step is named in failed, a warning is logged and null is
            // returned, so later steps still run.
            try { return build(); }
            catch (Exception e) { failed.Add(what); Log.Warning($"Effects: Bloodthorn Ferry: {what} threw {e.GetType().Name}: {e.Message}; skipped, the rest still builds"); return null; }
        }

        /// <summary>A built layer, or null when the builder returned nothing usable.</summary>
        private static FxSprite Layer(string what, Func<FxSprite> build)
        {
            FxSprite layer = Guard(what, build);
            // A sprite whose material is missing or destroyed counts as no layer at all.
            return (layer != null && layer.material) ? layer : null;
        }

        private static string On(FxSprite sprite) => (sprite != null && sprite.material) ? "on" : "off";

        private static string Describe(GameObject prefab) => !prefab ? "none" : "EffectDef " + prefab.name;

        private static string BlastLayer(GameObject clone, string field, float factor)
        {
            if (!clone) return "off (no clone)";
            // The report may be null; then the ramp count is left out.
            TintReport report = PhainonEffects.Find(field)?.tint;
            // Counts distinct materials, because a material with several tint properties has
            // several entries.
            int fading = coreTints.Where(t => t.fades).Select(t => t.material).Distinct().Count();
            return clone.name + " (" + (report != null ? report.blendedRampsKept + " own ramps kept, " : "") +
                   "see-through: " + coreNote + "; " +
                   $"opacity {CoreOpacity:0.##} on {fading} alpha-blended material(s); scale = radius x {factor:0.##})";
        }

        // -------- the core's colour tints --------

        private static void CollectTints(List<Tint> into, string field)
        {
            // Cleared first so a rebuild does not duplicate entries.
            into.Clear();
            PhainonEffects.Entry entry = PhainonEffects.Find(field);
            // Without an entry, prefab or report the list stays empty, and ApplyTints then changes
            // nothing.
            if (entry != null && entry.prefab && entry.tint != null) AddTints(into, entry.tint);
        }
        /// <summary>
        /// Adds a report's created materials to 'into', one entry per tint property the material
        /// has, with its recoloured colour and whether it renders alpha-blended.
        /// </summary>
        private static void AddTints(List<Tint> into, TintReport report)
        {
            foreach (Material material in report.created)
                if (material)
                {
                    // The blend mode is read once here, so a later change to a material's blend
                    // does not update its fades flag.
                    bool fades = AlphaBlended(material);
                    foreach (string name in PhainonEffects.TintProperties)
                        if (material.HasProperty(name))
                            into.Add(new Tint { material = material, property = Shader.PropertyToID(name), recoloured = material.GetColor(name), fades = fades });
                }
        }
        /// <summary>
        /// Writes the tints back: the recoloured channels times the brightness, and the alpha of
        /// alpha-blended materials times the opacity.
        /// </summary>
        private static void ApplyTints(List<Tint> tints, float brightness, float opacity)
        {
            // A negative brightness gives black.
            float scale = Mathf.Max(0f, brightness);
            float alpha = Mathf.Clamp01(opacity);
            foreach (Tint tint in tints)
                if (tint.material)
                {
                    // Example: baseline (0.8, 0.4, 0.2, 0.9), brightness 0.3, opacity 0.4 gives
                    // (0.24, 0.12, 0.06, 0.36) on a fading material; a non-fading one keeps alpha
                    // 0.9.
                    Color c = tint.recoloured;
                    tint.material.SetColor(tint.property, new Color(c.r * scale, c.g * scale, c.b * scale,
                        tint.fades ? c.a * alpha : c.a));
                }
        }
        /// <summary>
        /// Accepts either naming of the blend properties.
        /// </summary>
        private static bool AlphaBlended(Material m) =>
            BlendPair(m, "_SrcBlend", "_DstBlend") || BlendPair(m, "_SrcBlendFloat", "_DstBlendFloat");
        /// <summary>SrcAlpha (5) / OneMinusSrcAlpha (10) on the given blend pair.</summary>
        private static bool BlendPair(Material m, string src, string dst) =>
            m.HasProperty(src) && m.HasProperty(dst) &&
            Mathf.RoundToInt(m.GetFloat(src)) == 5 && Mathf.RoundToInt(m.GetFloat(dst)) == 10;
        private static string FadingNames(List<Tint> tints)
        {
            // Only fading materials that still exist, each name listed once.
            List<string> names = tints.Where(t => t.fades && t.material).Select(t => t.material.name).Distinct().ToList();
            return names.Count != 0 ? $"{names.Count} material(s): {string.Join(", ", names)}" : "none";
        }

        // -------- the core's parts and see-through --------

        private static string InstallCoreParts()
        {
            GameObject clone = PhainonEffects.bloodthornCore;
            if (!clone) return "no core clone";
            // Adds the component only once, even across rebuilds.
            if (!clone.GetComponent<BloodthornCoreParts>()) clone.AddComponent<BloodthornCoreParts>();
            // Applies the rules now, on the prefab, so its renderers start in the configured
            // state.
            ApplyCoreParts(clone.GetComponentsInChildren<ParticleSystemRenderer>(true), clone.transform);
            return CorePartsNote(clone);
        }

        /// <summary>
        /// Moves the core's donut materials onto the Cloud Remap shader as alpha-blended; the
        /// shader comes from the core's own Cloud Remap material, else the plain shell basis.
        /// </summary>
        internal static void SeeThroughCore()
        {
            // Reset so a failed run does not leave an earlier result in the notes.
            coreNote = "not converted";
            coreDetail = "not converted";
            PhainonEffects.Entry entry = PhainonEffects.Find("bloodthornCore");
            if (entry == null || !entry.prefab || entry.tint == null) { coreNote = coreDetail = "no core clone"; return; }
            // Destroyed materials are dropped before any name or shader is read.
            List<Material> materials = entry.tint.created.Where(m => (bool)m).ToList();
            // Prefers a Cloud Remap material whose name begins with CoreShaderSource, then any
            // Cloud Remap material.
            Material source = materials.FirstOrDefault(m => IsCloudRemap(m) && m.name.StartsWith(CoreShaderSource, StringComparison.Ordinal))
                              ?? materials.FirstOrDefault(IsCloudRemap);
            Shader shader;
            string shaderFrom;
            if (source != null) { shader = source.shader; shaderFrom = source.name; }
            else { shader = PhainonEffects.PlainCloudRemapShader(out string basis); shaderFrom = "the plain shell basis " + basis; }
            // Without a shader the donut keeps its current shader and is not converted.
            if (!shader)
            {
                coreNote = coreDetail = "no Cloud Remap shader, the donut stays opaque";
                WarnOnce("no Hopoo Games/FX/Cloud Remap shader on the core or the plain shell basis; the core's donut ring stays opaque (the blast still spawns; CoreOpacity still thins its other alpha-blended materials)");
                return;
            }
            List<string> briefs = new List<string>();
            List<string> details = new List<string>();
            foreach (Material m in materials)
            {
                // Only materials named with a see-through prefix are touched.
                if (!CoreSeeThroughMaterials.Any(prefix => m.name.StartsWith(prefix, StringComparison.Ordinal))) continue;
                // A material already on the target shader is left as it is, including its blend,
                // queue and keywords, and is only reported.
                if (m.shader == shader) details.Add(m.name + ": already " + shader.name);
                else { details.Add(ToAlphaBlended(m, shader, shaderFrom, out string brief)); briefs.Add(brief); }
            }
            // No details at all means no donut material was found, which differs from donuts that
            // were found but already converted.
            if (details.Count == 0)
            {
                coreNote = coreDetail = "no donut material on the core, nothing converted";
                WarnOnce("the core has no " + string.Join("/", CoreSeeThroughMaterials) + " instance; nothing converted (the blast still spawns)");
                return;
            }
            // Briefs exist only for materials that were actually converted.
            coreNote = briefs.Count > 0 ? string.Join(", ", briefs) : "donut already alpha-blended";
            coreDetail = string.Join("; ", details);
        }

        /// <summary>
        /// Matches the shader name exactly.
        /// </summary>
        private static bool IsCloudRemap(Material m) => m && m.shader && m.shader.name == "Hopoo Games/FX/Cloud Remap";

        private static string ToAlphaBlended(Material m, Shader shader, string shaderFrom, out string brief)
        {
            // The shader, queue and keywords are captured before any change, for the report.
            string fromName = m.shader ? m.shader.name : "no shader";
            int fromQueue = m.renderQueue;
            string fromKeywords = string.Join(" ", m.shaderKeywords.OrderBy(k => k, StringComparer.Ordinal));
            m.shader = shader;
            // The old _AlphaBias is read before it is zeroed, so the report shows both values.
            string alphaBias = Float(m, "_AlphaBias");
            SetIfPresent(m, "_AlphaBias", 0f);
            // 5 and 10 are the SrcAlpha and OneMinusSrcAlpha blend factors, the same pair that
            // AlphaBlended checks.
            SetIfPresent(m, "_SrcBlend", 5f);
            SetIfPresent(m, "_DstBlend", 10f);  // SrcAlpha / OneMinusSrcAlpha
            // Recorded so the report can say the shader fixes depth writes when it has no _ZWrite
            // property.
            bool hasZWrite = m.HasProperty("_ZWrite");
            SetIfPresent(m, "_ZWrite", 0f);
            // The queue is set to 3000 whatever the material had before.
            m.renderQueue = 3000;
            // Keeps each keyword in step with the float toggle it belongs to, as the material
            // holds it now. Example: _FresnelOn 1 enables FRESNEL, 0 disables it. Toggles the
            // shader lacks are left alone.
            foreach (KeyValuePair<string, string> toggle in CloudRemapToggles)
                if (m.HasProperty(toggle.Key))
                    if (m.GetFloat(toggle.Key) != 0f) m.EnableKeyword(toggle.Value); else m.DisableKeyword(toggle.Value);
            // CLOUDNORMAL has no toggle in the table and is always switched off.
            m.DisableKeyword("CLOUDNORMAL");
            string toKeywords = string.Join(" ", m.shaderKeywords.OrderBy(k => k, StringComparer.Ordinal));
            Texture ramp = m.HasProperty("_RemapTex") ? m.GetTexture("_RemapTex") : null;
            // The texture's format and readability are shown only when the ramp is a Texture2D.
            string rampNote = !ramp ? "no ramp" : $"{ramp.name} ({((ramp as Texture2D) is { } flat2D ? $"{flat2D.format}, readable {flat2D.isReadable}" : ramp.GetType().Name)}; {(ramp.name == CoreRampName ? CoreRampAlpha : "alpha not known for this ramp")})";
            brief = $"donut {Short(fromName)} -> {Short(m.shader.name)} {Float(m, "_SrcBlend")}/{Float(m, "_DstBlend")}, " +
                    $"queue {fromQueue} -> {m.renderQueue}, ramp {(ramp ? ramp.name : "none")} " +
                    $"{(ramp && ramp.name == CoreRampName ? "alpha 0 below ~0.36, 1 above" : "alpha unknown")}";
            return $"{m.name}: {fromName} -> {m.shader.name} (from {shaderFrom}), _SrcBlend {Float(m, "_SrcBlend")}, _DstBlend {Float(m, "_DstBlend")}, " +
                   $"zWrite {(hasZWrite ? $"_ZWrite {Float(m, "_ZWrite")}" : "0 (fixed by the shader)")}, queue {fromQueue} -> {m.renderQueue}, " +
                   $"keywords [{fromKeywords}] -> [{toKeywords}], _AlphaBias {alphaBias} -> {Float(m, "_AlphaBias")}, _AlphaBoost {Float(m, "_AlphaBoost")}, " +
                   $"_InvFade {Float(m, "_InvFade")}, _Cull {Float(m, "_Cull")}, " +
                   $"ramp {rampNote}";
        }

        /// <summary>
        /// Keeps the text after the last slash, so "Hopoo Games/FX/Cloud Remap" becomes "Cloud
        /// Remap"; a name with no slash is returned whole.
        /// </summary>
        private static string Short(string shaderName) { int slash = shaderName.LastIndexOf('/'); return slash < 0 ? shaderName : shaderName.Substring(slash + 1); }

        // -------- the charge's additive layers --------

        private static FxSprite AdditiveFrom(string name, Texture2D texture)
        {
            // A missing texture gives no layer, and no material is made.
            if (!texture) return null;
            // Drops the first three characters of the name, so "texPhainonFxCore" becomes
            // "matPhainonFxCore".
            Material material = PhainonEffects.BuildFlareMaterial("mat" + name.Substring(3), texture, PhainonEffects.PhainonPalette);
            if (!material)
            {
                WarnOnce("no plain Cloud Remap material: the wind-up's core and arcs are off");
                return null;
            }
            // Example: a queue of 3000 becomes 3010, while 3100 stays 3100.
            material.renderQueue = Mathf.Max(material.renderQueue, AdditiveQueue);
            // Only the first material records the gains it started with, before ApplyTuning
            // overwrites them.
            if (windUpMaterials.Count == 0) basisGains = "_Boost " + Float(material, "_Boost") + ", _AlphaBoost " + Float(material, "_AlphaBoost");
            // Every wind-up material shares the one gold ramp, so refilling it changes all of
            // them.
            if (material.HasProperty("_RemapTex")) material.SetTexture("_RemapTex", GoldRamp);
            windUpMaterials.Add(material);
            // The aspect comes from the source texture, such as 4 for the 64x16 line.
            return new FxSprite { name = name, material = material, aspect = Aspect(texture) };
        }

        /// <summary>A float property to two decimals, or "none" when the shader lacks it.</summary>
        private static string Float(Material m, string property) =>
            m.HasProperty(property) ? m.GetFloat(property).ToString("0.##", CultureInfo.InvariantCulture) : "none";

        /// <summary>Refills the gold ramp, sets the wind-up gains and reapplies the core's tints.</summary>
        internal static void ApplyTuning()
        {
            // Refills the ramp's pixels only if the GoldRamp getter has already created it.
            FillGoldRamp();
            foreach (Material material in windUpMaterials)
            {
                SetIfPresent(material, "_Boost", AdditiveBoost);
                SetIfPresent(material, "_AlphaBoost", AdditiveAlphaBoost);
                // _AlphaBias is always reset to 0 and has no tuning value.
                SetIfPresent(material, "_AlphaBias", 0f);
            }
            ApplyTints(coreTints, CoreBrightness, CoreOpacity);
        }

        private static void SetIfPresent(Material m, string property, float value)
        {
            // Destroyed materials and shaders without the property are skipped silently.
            if (m && m.HasProperty(property)) m.SetFloat(property, value);
        }

        /// <summary>
        /// The warm-gold remap strip across U: transparent black to deep amber, gold, then the hot
        /// band to white.
        /// </summary>
        internal static Texture2D GoldRamp
        {
            get
            {
                // Created on first access, and again if the texture has been destroyed.
                if (!goldRamp)
                {
                    // 256 texels along U, one row, no mipmaps.
                    Texture2D ramp = new Texture2D(256, 1, TextureFormat.RGBA32, false) { name = "texPhainonRampBloodthornGold" };
                    // Clamp stops U at either edge from wrapping between the white end and the
                    // transparent start.
                    ramp.wrapMode = TextureWrapMode.Clamp;
                    ramp.filterMode = FilterMode.Bilinear;
                    ramp.hideFlags = HideFlags.HideAndDontSave;
                    goldRamp = ramp;
                    FillGoldRamp();
                }
                return goldRamp;
            }
        }
        private static void FillGoldRamp()
        {
            // Before the getter first runs there is nothing to fill, so an early ApplyTuning is
            // harmless.
            if (!goldRamp) return;
            float hot = Mathf.Clamp(RampHotStart, 0.35f, 0.98f);
            // Example: RampHotStart 0.86 gives hot 0.86 and white 0.86 + 0.14 x 0.55 = 0.937.
            float white = Mathf.Lerp(hot, 1f, 0.55f);
            Color[] colours = new Color[256];
            for (int i = 0; i < 256; i++)
            {
                float u = i / 255f;
                // Bands along U: up to 0.12 from transparent black to deep amber, up to 0.3 from
                // deep to gold, flat gold until hot, gold to hot pale gold until white, then on to
                // pure white at 1.
                Color c = u < StrokeCore ?
                          Color.Lerp(new Color(0.0f, 0.0f, 0.0f, 0.0f), RampDeep, u / StrokeCore) :
                          u < StrokeBody ? Color.Lerp(RampDeep, RampGold, (u - StrokeCore) / (StrokeBody - StrokeCore)) :
                          u < hot ? RampGold :
                          u < white ? Color.Lerp(RampGold, RampHot, (u - hot) / (white - hot)) :
                          Color.Lerp(RampHot, Color.white, (u - white) / (1f - white));
                // Overrides the blended alpha: it rises from 0 to 1 over the first band, for
                // example 0.5 at u 0.06, and is 1 beyond it.
                c.a = u < StrokeCore ? u / StrokeCore : 1f;
                colours[i] = c;
            }
            goldRamp.SetPixels(colours);
            // Uploads without mipmaps and keeps the pixels readable, so FillGoldRamp can run again
            // later.
            goldRamp.Apply(false, false);
        }

        /// <summary>
        /// A missing texture or a zero height gives 1.
        /// </summary>
        private static float Aspect(Texture texture) =>
            (!texture || texture.height <= 0) ? 1f : (float)texture.width / texture.height;

        private static void WarnOnce(string what)
        {
            // HashSet.Add returns false for a message already seen, so each distinct message is
            // logged once.
            if (warned.Add(what)) Log.Warning("Effects: Bloodthorn Ferry: " + what);
        }

        // -------- code-built textures --------

        private static Texture2D NewTexture(string name, int width, int height)
        {
            // With mipmaps, in linear colour space.
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, true, true) { name = name };
            texture.wrapMode = TextureWrapMode.Clamp;
            // Trilinear filtering blends between the mip levels.
            texture.filterMode = FilterMode.Trilinear;
            texture.hideFlags = HideFlags.HideAndDontSave;
            return texture;
        }
        /// <summary>Writes the values as white with matching alpha and uploads the texture.</summary>
        private static Texture2D Finish(Texture2D texture, float[] values)
        {
            Color32[] pixels = new Color32[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Each value is clamped to 0..1 and written to all four channels; 0.5 becomes 128.
                byte v = (byte)Mathf.RoundToInt(Mathf.Clamp01(values[i]) * 255f);
                pixels[i] = new Color32(v, v, v, v);
            }
            texture.SetPixels32(pixels);
            // Builds the mipmaps and drops the CPU copy, so this texture cannot be rewritten
            // afterwards.
            texture.Apply(true, true);
            return texture;
        }
        /// <summary>A horizontal line: every row carries the stroke profile of its distance from the middle.</summary>
        private static Texture2D LineTexture(int width, int height)
        {
            float[] values = new float[width * height];
            for (int y = 0; y < height; y++)
            {
                // v is the row's centre in 0..1. With 16 rows, row 0 gives v 0.03125 and q 0.9375,
                // row 7 gives q 0.0625.
                float v = (y + 0.5f) / height;
                float strength = Profile(Mathf.Abs(2f * v - 1f), StrokeBody, StrokeCore);
                // Every texel in a row gets the same value, so the line is uniform along its
                // length.
                for (int x = 0; x < width; x++) values[y * width + x] = strength;
            }
            return Finish(NewTexture("texPhainonFxLine", width, height), values);
        }
        /// <summary>A soft body plus a sharp core, by the distance q from the centre (0..1).</summary>
        private static float Profile(float q, float body, float core)
        {
            q = Mathf.Clamp01(q);
            // With body 0.3 and core 0.12: q 0 gives 1; q from 0.12 to 0.35 gives the plateau 0.3;
            // beyond that the body fades smoothly to 0 at q 1.
            return body * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.35f, 1f, q))) + (1f - body) * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, core, q)));
        }

        /// <summary>
        /// An inactive, never-pooled effect template with the given driver, registered as an
        /// EffectDef and listed with the mod's effects.
        /// </summary>
        private static GameObject BuildTemplate(string name, float life, Type driver)
        {
            if (!holder)
            {
                // The holder is inactive, so templates under it never run their components.
                // DontDestroyOnLoad keeps it alive across scene loads.
                holder = new GameObject("PhainonBloodthornFxTemplates");
                holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            GameObject template = new GameObject(name);
            // Passing false keeps the template's local position at the origin of the holder.
            template.transform.SetParent(holder.transform, false);
            EffectComponent effect = template.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.effectIndex = EffectIndex.Invalid;
            VFXAttributes vfx = template.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // Never pooled, so every spawn gets a fresh instance.
            vfx.DoNotPool = true;
            // Example: ChargeLife 0.3 destroys the instance after 0.55 s.
            template.AddComponent<DestroyOnTimer>().duration = life + 0.25f;
            // The driver type is added as a component, so it must be a component type.
            template.AddComponent(driver);
            PhainonMod.Modules.Asset.effectDefs.Add(new EffectDef(template));
            // Each call adds another EffectDef and another effect-list entry.
            PhainonEffects.AddEntry(name, name, "built in code", template, true, $"Bloodthorn Ferry, {life:0.##} s, never pooled");
            return template;
        }

        // -------- spawning --------

        internal static void SpawnBlast(Vector3 centre, Quaternion facing, float radius, bool transmit = true)
        {
            // The radius is scaled by CoreScale; a zero or negative result is skipped in
            // SpawnScaled.
            SpawnScaled(PhainonEffects.bloodthornCore, "Bloodthorn blast core", centre, facing, radius * CoreScale, transmit);
        }
        internal static void SpawnCharge(Vector3 centre, Quaternion facing, float radius, bool transmit = true)
        {
            // The charge never spawns below scale 0.5: a radius of 0.2 spawns at 0.5.
            SpawnScaled(charge, "Bloodthorn charge", centre, facing, Mathf.Max(0.5f, radius), transmit);
        }
        /// <summary>Spawns a registered effect prefab at the given scale; a missing or unregistered prefab is skipped.</summary>
        internal static void SpawnScaled(GameObject prefab, string what, Vector3 centre, Quaternion facing, float scale, bool transmit)
        {
            // A missing prefab, a non-positive scale or a prefab that EffectCheck does not report
            // as registered means nothing spawns.
            if (!prefab || scale <= 0f || !EffectCheck.IsRegistered(prefab, what)) return;
            // transmit is passed straight to SpawnEffect.
            RoR2.EffectManager.SpawnEffect(prefab, new RoR2.EffectData
            {
                origin = centre,
                rotation = facing,
                scale = scale
            }, transmit);
        }
        /// <summary>
        /// A subtle screen flash on the cameras that follow the given body.
        /// </summary>
        internal static void CasterFlash(CharacterBody body)
        {
            // Does nothing when the toggle is off or the body is missing.
            if (!CasterFlashOn || !body) return;
            // Flashes every camera rig whose target is this body, so several rigs can flash at
            // once.
            foreach (RoR2.CameraRigController rig in RoR2.CameraRigController.readOnlyInstancesList)
                if (rig && rig.targetBody == body)
                    PhainonMod.Components.ScreenFlash.PlayOn(rig, CasterFlashColor, CasterFlashPeak,
                                                              CasterFlashRampIn, CasterFlashHold, CasterFlashFade, CasterFlashHdr);
        }
    }
}
