using System.Collections.Generic;
using System.Linq;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Modules;
using PhainonMod.Survivors;
using R2API;
using RoR2;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// The mod's recoloured effects: copies of the game's effects with their materials, particle
    /// colours, lights and trails moved onto Phainon's gold (or Khaslana's ice), plus the Stardeath
    /// props, the flares trail and the brace shells built in code. Every spawnable copy is registered as
    /// an EffectDef in Asset.effectDefs and listed as an <see cref="Entry"/> under its field's name.
    /// With "Use Recoloured Effects" off nothing is built and the callers keep the vanilla effects.
    /// </summary>
    internal static class PhainonEffects
    {
        // -------- colours

        internal static readonly Color PhainonGold = new Color(1f, 0.8f, 0.2f);
        internal static readonly Color PhainonRoyalBlue = new Color(0.255f, 0.412f, 0.882f);
        private static readonly Color KhaslanaIce = new Color(0.55f, 0.8f, 1f);

        /// <summary>Gold running to white.</summary>
        internal static readonly Palette PhainonPalette = new Palette("PhainonGold",
            PhainonGold, new Color(1f, 0.96f, 0.8f), new Color(1f, 0.62f, 0.12f));

        /// <summary>Deep blue running to ice white.</summary>
        private static readonly Palette KhaslanaPalette = new Palette("KhaslanaIce",
            new Color(0.2f, 0.45f, 0.95f), new Color(0.8f, 0.93f, 1f), KhaslanaIce);

        /// <summary>The colour properties a recolour rewrites, in this order.</summary>
        internal static IEnumerable<string> TintProperties => TintPropertyNames;
        private static readonly string[] TintPropertyNames = { "_TintColor", "_Color", "_EmColor", "_EmissionColor" };

        /// <summary>
        /// Particle parts of the Bloodthorn core that start switched off (name prefixes): the
        /// distortion, which a recolour can't touch, and the debris that reads as the void's own.
        /// </summary>
        internal static IEnumerable<string> BloodthornCoreOff => CoreOff;
        private static readonly string[] CoreOff = { "Distortion", "Debris" };

        internal static bool Enabled => Config.useRecolouredEffects == null || Config.useRecolouredEffects.Value;

        // -------- sources

        internal const string SweepKey = "RoR2/Base/Merc/MercSwordFinisherSlash.prefab";
        internal const string DashKey = "RoR2/Base/Merc/MercAssaulterEffect.prefab";
        internal const string SoulscorchSlashKey = "RoR2/Base/Merc/MercSwordSlashWhirlwind.prefab";
        internal const string SoulscorchLineKey = "RoR2/Base/Brother/BrotherFirePillarEffect.prefab";
        internal const string BloodthornCoreKey = "RoR2/DLC1/VoidMegaCrab/VoidMegaCrabAntimatterExplosion.prefab";
        internal const string SunShellKey = "RoR2/Base/Grandparent/GrandParentSun.prefab";
        internal const string GravShellKey = "RoR2/Base/Grandparent/GrandparentGravSphereGhost.prefab";
        internal const string VoidDeathLegacyPath = "Prefabs/Effects/VoidDeathEffect";
        internal const string CloudRemapShaderName = "Hopoo Games/FX/Cloud Remap";

        /// <summary>The Stardeath minis land with this radius in metres.</summary>
        internal const float MiniRadius = 4f;
        /// <summary>HangingMeteor's authored rock radius, for a ball without its own.</summary>
        internal const float DefaultRockRadius = 189f;
        /// <summary>The ball template's lifetime before HangingMeteor times it: its default hang, drop and tail.</summary>
        private const float BallLife = 2.7f;

        // -------- the effects

        internal static GameObject beginningOfTheEnd, bloodthornCore, botEBanish, dash, finalHit, finalHitNova,
            flaresBlink, flaresTrail, giantImpact, khaslanaHit, khaslanaSwing, meteorImpact, meteorTravel,
            meteorWarning, slashHit, slashSwing, soulscorchLine, soulscorchSlash, stardeathBall, StardeathMini,
            sweep, transformFlash;

        /// <summary>The blade ribbon's material; null when the swing copy did not build.</summary>
        internal static Material slashRibbon;
        internal static string slashRibbonKind = "none";
        internal static Material braceFieldGravMaterial, braceFieldSunMaterial;
        internal static Mesh braceFieldGravMesh, braceFieldSunMesh;
        /// <summary>The scale the Stardeath minis spawn at (MiniRadius over the shell mesh's radius).</summary>
        internal static float StardeathMiniScale = 1f;

        /// <summary>One built effect, under the name of the static field that holds it.</summary>
        internal sealed class Entry
        {
            internal string field;
            internal string name;
            internal string source;
            internal GameObject prefab;
            internal bool registered;
            internal string note;
            /// <summary>What the recolour changed; null for effects built in code.</summary>
            internal TintReport tint;

            public override string ToString() =>
                $"{field} = {(prefab ? prefab.name : "none")} ({source}{(registered ? ", EffectDef" : "")}{(string.IsNullOrEmpty(note) ? "" : "; " + note)})";
        }

        private static readonly List<Entry> entries = new List<Entry>();
        private static GameObject holder;
        private static Material plainBasis;

        internal static Entry Find(string fieldName)
        {
            foreach (Entry entry in entries)
                if (string.Equals(entry.field, fieldName, System.StringComparison.Ordinal)) return entry;
            return null;
        }

        /// <summary>Lists an effect; a second entry for the same field replaces the first.</summary>
        internal static void AddEntry(string field, string name, string source, GameObject prefab, bool registered, string note)
        {
            entries.RemoveAll(e => string.Equals(e.field, field, System.StringComparison.Ordinal));
            entries.Add(new Entry { field = field, name = name, source = source, prefab = prefab, registered = registered, note = note });
        }

        // -------- the build

        internal static void Create()
        {
            if (!Enabled)
            {
                Log.Info("Effects: Use Recoloured Effects is off; the vanilla effects are used as they are");
                return;
            }
            Palette gold = PhainonPalette, ice = KhaslanaPalette;

            slashSwing = Effect("slashSwing", "PhainonSlashSwing", PlaceholderVisuals.SwingEffectKey, gold, "Slash swing");
            slashHit = Effect("slashHit", "PhainonSlashHit", PlaceholderVisuals.HitEffectKey, gold, "Slash hit");
            sweep = Effect("sweep", "PhainonSweep", SweepKey, gold, "Let There Be Light sweep");
            dash = Effect("dash", "PhainonDash", DashKey, gold, "dash");
            transformFlash = Effect("transformFlash", "PhainonTransformFlash", KhaslanaForm.SpawnEffectKey, gold, "transform and form-end flash");
            beginningOfTheEnd = Effect("beginningOfTheEnd", "PhainonBeginningOfTheEnd", PhainonSurvivor.BeginningOfTheEndEffectKey, gold, "Beginning of the End");
            GameObject voidDeath = GenericCharacterDeath.voidDeathEffect ? GenericCharacterDeath.voidDeathEffect : Asset.Load<GameObject>(null, VoidDeathLegacyPath);
            botEBanish = Clone("botEBanish", "PhainonBanishDeath", voidDeath, "void death effect", gold, "Beginning of the End banish death", true);

            khaslanaSwing = Effect("khaslanaSwing", "KhaslanaSlashSwing", PlaceholderVisuals.SwingEffectKey, ice, "Khaslana swing");
            khaslanaHit = Effect("khaslanaHit", "KhaslanaSlashHit", PlaceholderVisuals.HitEffectKey, ice, "Khaslana hit");
            soulscorchSlash = Effect("soulscorchSlash", "KhaslanaSoulscorchSlash", SoulscorchSlashKey, ice, "Soulscorch slash");
            soulscorchLine = Clone("soulscorchLine", "KhaslanaSoulscorchLine", Asset.Load<GameObject>(SoulscorchLineKey), SoulscorchLineKey, ice,
                "Soulscorch line, instantiated and sized by SoulscorchLine", false);
            flaresBlink = Effect("flaresBlink", "KhaslanaFlaresBlink", KhaslanaForm.FlaresBlinkEffectKey, ice, "Flares blink");
            finalHit = Effect("finalHit", "KhaslanaFinalHit", KhaslanaForm.FinalHitEffectKey, gold, "Final Hit and Stardeath giant slam");
            finalHitNova = Effect("finalHitNova", "KhaslanaFinalHitNova", KhaslanaForm.FinalHitFallbackEffectKey, gold, "Final Hit nova");
            giantImpact = Effect("giantImpact", "KhaslanaGiantImpact", KhaslanaForm.GiantImpactKey, gold, "Stardeath giant impact");
            bloodthornCore = Effect("bloodthornCore", "KhaslanaBloodthornCore", BloodthornCoreKey, gold, "Bloodthorn blast core");
            CreateMeteorEffects(gold);

            braceFieldSunMaterial = Shell("braceFieldSun", SunShellKey, gold, out braceFieldSunMesh);
            braceFieldGravMaterial = Shell("braceFieldGrav", GravShellKey, gold, out braceFieldGravMesh);
            CreateSlashRibbon();
            // The code-built effects come last: their flare materials take the plain Cloud Remap
            // basis from the copies above.
            flaresTrail = BuildFlaresTrail(ice);
            stardeathBall = BuildStardeathBall();
            StardeathMini = BuildStardeathMini();
            BloodthornFx.Build();

            foreach (Entry entry in entries)
                if (entry.tint != null) Log.Debug($"Effects: {entry.name} from {entry.source}: {entry.tint.Summary}");
            int built = entries.Count(e => e.prefab);
            Log.Info($"Effects: {built} of {entries.Count} built, {Asset.effectDefs.Count} EffectDef(s); " + string.Join("; ", entries));
        }

        /// <summary>
        /// The Stardeath meteor effects, from the MeteorStorm template like KhaslanaForm picks them;
        /// the warning is cut to the Verdict's own impact delay.
        /// </summary>
        private static void CreateMeteorEffects(Palette palette)
        {
            GameObject template = Asset.Load<GameObject>(KhaslanaForm.MeteorStormKey);
            MeteorStormController controller = template ? template.GetComponent<MeteorStormController>() : null;
            GameObject warning = controller && controller.warningEffectPrefab ? controller.warningEffectPrefab : Asset.Load<GameObject>(KhaslanaForm.MeteorWarningFallbackKey);
            GameObject impact = controller && controller.impactEffectPrefab ? controller.impactEffectPrefab : Asset.Load<GameObject>(KhaslanaForm.MeteorImpactFallbackKey);
            meteorWarning = Clone("meteorWarning", "KhaslanaMeteorWarning", warning, "MeteorStorm warning", palette, "Stardeath warning", true);
            meteorTravel = Clone("meteorTravel", "KhaslanaMeteorTravel", controller ? controller.travelEffectPrefab : null, "MeteorStorm travel", palette, "Stardeath travel", true);
            meteorImpact = Clone("meteorImpact", "KhaslanaMeteorImpact", impact, "MeteorStorm impact", palette, "Stardeath impact", true);
            if (meteorWarning && meteorWarning.GetComponent<DestroyOnTimer>() is DestroyOnTimer timer)
            {
                // The vanilla warning outlasts the Verdict's strikes; it ends with the later of the
                // mini and giant impacts instead.
                float shown = Mathf.Max(0.1f, Mathf.Max(SkillStates.Khaslana.StardeathVerdict.MiniImpactDelay, SkillStates.Khaslana.StardeathVerdict.GiantImpactDelay));
                Find("meteorWarning").note += $", shortened {timer.duration:0.##} -> {shown:0.##} s";
                timer.duration = shown;
            }
        }

        private static GameObject Effect(string field, string name, string key, Palette palette, string what)
        {
            return Clone(field, name, Asset.Load<GameObject>(key), key, palette, what, true);
        }

        /// <summary>
        /// A recoloured copy of the source, listed under its field; registered as an EffectDef when
        /// asked and when it has an EffectComponent. Null when the source did not load.
        /// </summary>
        private static GameObject Clone(string field, string name, GameObject source, string sourceLabel, Palette palette, string what, bool register)
        {
            if (!source)
            {
                AddEntry(field, name, sourceLabel, null, false, what + ": source missing");
                return null;
            }
            GameObject clone;
            TintReport report;
            try
            {
                clone = PrefabAPI.InstantiateClone(source, name, false);
                report = Retint(clone, palette);
            }
            catch (System.Exception e)
            {
                // One bad copy costs only its own effect; the callers fall back to the vanilla one.
                Log.Warning($"Effects: {name} from {sourceLabel} threw {e.GetType().Name}: {e.Message}; skipped");
                AddEntry(field, name, sourceLabel, null, false, what + ": copy failed");
                return null;
            }
            if (register && !clone.GetComponent<EffectComponent>())
            {
                // EffectManager can't spawn it, so the field stays empty and the callers keep the
                // vanilla effect.
                Object.Destroy(clone);
                AddEntry(field, name, sourceLabel, null, false, what + ": the source has no EffectComponent, vanilla kept");
                return null;
            }
            if (register) Asset.effectDefs.Add(new EffectDef(clone));
            AddEntry(field, name, sourceLabel, clone, register, what);
            Find(field).tint = report;
            return clone;
        }

        /// <summary>The first mesh of a shell source and a recoloured copy of its material.</summary>
        private static Material Shell(string field, string key, Palette palette, out Mesh mesh)
        {
            GameObject source = Asset.Load<GameObject>(key);
            MeshFilter filter = source ? source.GetComponentInChildren<MeshFilter>(true) : null;
            MeshRenderer renderer = filter ? filter.GetComponent<MeshRenderer>() : null;
            mesh = filter ? filter.sharedMesh : null;
            var tinted = new List<string>();
            Material material = mesh && renderer && renderer.sharedMaterial ? TintedCopy(renderer.sharedMaterial, palette, tinted, true) : null;
            AddEntry(field, key, key, material ? source : null, false, material
                ? $"shell {mesh.name} / {material.name} [{string.Join(",", tinted)}]"
                : "shell: " + (!source ? "source missing" : "no mesh with a material"));
            return material;
        }

        /// <summary>The blade ribbon draws with a copy of the recoloured swing's first material.</summary>
        private static void CreateSlashRibbon()
        {
            Entry swing = Find("slashSwing");
            Material source = swing?.tint?.created.FirstOrDefault(m => m);
            if (!source)
            {
                slashRibbon = null;
                slashRibbonKind = "none";
                return;
            }
            slashRibbon = new Material(source) { name = "matPhainonSlashRibbon" };
            slashRibbonKind = source.name + " on " + (source.shader ? source.shader.name : "no shader");
        }

        // -------- the code-built effects

        private static GameObject Holder()
        {
            if (!holder)
            {
                holder = new GameObject("PhainonEffectTemplates");
                // Inactive, so templates never run their components; each template stays
                // activeSelf, so spawned copies come out active.
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            return holder;
        }

        private static GameObject Template(string name, float life, bool pooled)
        {
            GameObject template = new GameObject(name);
            template.transform.SetParent(Holder().transform, false);
            EffectComponent effect = template.AddComponent<EffectComponent>();
            effect.applyScale = true;
            effect.effectIndex = EffectIndex.Invalid;
            VFXAttributes vfx = template.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            vfx.DoNotPool = !pooled;
            template.AddComponent<DestroyOnTimer>().duration = life;
            return template;
        }

        private static void Register(string field, GameObject template, string note)
        {
            Asset.effectDefs.Add(new EffectDef(template));
            AddEntry(field, template.name, "built in code", template, true, note);
        }

        private static void AddShell(GameObject host, Mesh mesh, Material material)
        {
            host.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = host.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        private static float MeshRadius(Mesh mesh) =>
            mesh ? Mathf.Max(mesh.bounds.extents.x, mesh.bounds.extents.y, mesh.bounds.extents.z) : 0f;

        /// <summary>
        /// The hanging Stardeath ball: the sun shell as the rock, a light, the contact glow and the
        /// HangingMeteor that drives it. Its rock radius is the shell mesh's, so the layout's radius
        /// maps straight onto a scale.
        /// </summary>
        private static GameObject BuildStardeathBall()
        {
            float meshRadius = MeshRadius(braceFieldSunMesh);
            if (!braceFieldSunMaterial || meshRadius <= 0f)
            {
                AddEntry("stardeathBall", "KhaslanaStardeathBall", "built in code", null, false, "no sun shell");
                return null;
            }
            // HangingMeteor sets the timer from its own hang and drop on every enable.
            GameObject template = Template("KhaslanaStardeathBall", BallLife, true);
            AddShell(template, braceFieldSunMesh, braceFieldSunMaterial);
            GameObject lightHost = new GameObject("BallLight");
            lightHost.transform.SetParent(template.transform, false);
            Light light = lightHost.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = PhainonPalette.accent;
            light.range = meshRadius * 3f;
            light.intensity = HangingMeteor.LightIntensity;
            light.shadows = LightShadows.None;
            ParticleSystem flame = meteorImpact ? meteorImpact.GetComponentInChildren<ParticleSystem>(true) : null;
            ParticleSystem[] glow = StardeathContactGlow.Build(template, flame);
            HangingMeteor meteor = template.AddComponent<HangingMeteor>();
            meteor.rockRadius = meshRadius;
            Register("stardeathBall", template, $"Stardeath ball, rock radius {meshRadius:0.##} m, {glow.Length} contact systems (flames {(flame ? "from " + flame.name : "built")})");
            return template;
        }

        /// <summary>A small sun shell that falls onto each mini's point, with a gold streak.</summary>
        private static GameObject BuildStardeathMini()
        {
            float meshRadius = MeshRadius(braceFieldSunMesh);
            if (!braceFieldSunMaterial || meshRadius <= 0f)
            {
                AddEntry("StardeathMini", "KhaslanaStardeathMini", "built in code", null, false, "no sun shell");
                return null;
            }
            GameObject template = Template("KhaslanaStardeathMini", 0.5f, true);
            AddShell(template, braceFieldSunMesh, braceFieldSunMaterial);
            Material streak = BuildFlareMaterial("matKhaslanaStardeathStreak", CinematicFx.FlareTexture, PhainonPalette);
            if (streak)
            {
                TrailRenderer trail = template.AddComponent<TrailRenderer>();
                trail.sharedMaterial = streak;
                trail.time = 0.25f;
                // Widths are in world units on the scaled prop: the streak is the rock's width.
                trail.startWidth = 2f * MiniRadius;
                trail.endWidth = 0f;
            }
            template.AddComponent<FallingProp>();
            StardeathMiniScale = MiniRadius / meshRadius;
            Register("StardeathMini", template, $"Stardeath mini, scale {StardeathMiniScale:0.###}, streak {(streak ? "on" : "off")}");
            return template;
        }

        /// <summary>
        /// The flares trail: an inactive template (FlaresTrail.Spawn activates its copy) with an ice
        /// streak and light. Not an EffectDef: it follows the body until stopped.
        /// </summary>
        private static GameObject BuildFlaresTrail(Palette palette)
        {
            Material material = BuildFlareMaterial("matKhaslanaFlaresTrail", CinematicFx.FlareTexture, palette);
            if (!material)
            {
                AddEntry("flaresTrail", "KhaslanaFlaresTrail", "built in code", null, false, "no plain Cloud Remap basis");
                return null;
            }
            GameObject template = new GameObject("KhaslanaFlaresTrail");
            template.SetActive(false);
            Object.DontDestroyOnLoad(template);
            TrailRenderer trail = template.AddComponent<TrailRenderer>();
            trail.sharedMaterial = material;
            trail.time = 0.4f;
            trail.startWidth = 1.2f;
            trail.endWidth = 0f;
            trail.emitting = false;
            GameObject lightHost = new GameObject("Glow");
            lightHost.transform.SetParent(template.transform, false);
            Light light = lightHost.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = palette.accent;
            light.range = 8f;
            light.intensity = 4f;
            light.shadows = LightShadows.None;
            template.AddComponent<FlaresTrail>();
            AddEntry("flaresTrail", template.name, "built in code", template, false, "Flares trail, parented to the body");
            return template;
        }

        // -------- spawning

        /// <summary>
        /// The prefab when it is one of this mod's registered effects (so EffectManager can spawn it
        /// once the catalog is built), else null - real null, so callers can use ??.
        /// </summary>
        internal static GameObject Spawnable(GameObject prefab)
        {
            if (!prefab || !prefab.GetComponent<EffectComponent>()) return null;
            foreach (EffectDef def in Asset.effectDefs)
                if (def != null && def.prefab == prefab) return prefab;
            return null;
        }

        /// <summary>Shows an effect on this peer only (not transmitted).</summary>
        internal static void SpawnLocal(GameObject prefab, string what, Vector3 position, Quaternion rotation, float scale)
        {
            if (!prefab || !EffectCheck.IsRegistered(prefab, what)) return;
            EffectManager.SpawnEffect(prefab, new EffectData { origin = position, rotation = rotation, scale = scale }, false);
        }

        /// <summary>A dash effect on the body, facing the dash, riding along with it; local only.</summary>
        internal static void SpawnDash(GameObject prefab, CharacterBody body, Vector3 direction, string what)
        {
            if (!prefab || !body || !EffectCheck.IsRegistered(prefab, what)) return;
            EffectManager.SpawnEffect(prefab, new EffectData
            {
                origin = body.corePosition,
                rotation = Util.QuaternionSafeLookRotation(direction),
                scale = body.radius,
                rootObject = body.gameObject,
            }, false);
        }

        /// <summary>
        /// The bursts of the transform sphere's dispel: the flash and the nova, local only. Returns
        /// what spawned, for the transform's log line.
        /// </summary>
        internal static string SpawnBursts(Vector3 centre)
        {
            if (!Enabled) return "none (Use Recoloured Effects off)";
            var spawned = new List<string>();
            foreach (var (prefab, what, scale) in new[] { (transformFlash, "Transform burst flash", 6f), (finalHitNova, "Transform burst nova", 8f) })
            {
                if (!prefab || !EffectCheck.IsRegistered(prefab, what)) continue;
                EffectManager.SpawnEffect(prefab, new EffectData { origin = centre, rotation = Quaternion.identity, scale = scale }, false);
                spawned.Add($"{prefab.name} x{scale:0.#}");
            }
            return spawned.Count > 0 ? string.Join(", ", spawned) : "none (no registered burst effect)";
        }

        /// <summary>The ball's scale that makes its rock as large as the layout's radius.</summary>
        internal static float BallScaleFor(float radius)
        {
            HangingMeteor meteor = stardeathBall ? stardeathBall.GetComponent<HangingMeteor>() : null;
            float rock = meteor && meteor.rockRadius > 0f ? meteor.rockRadius : DefaultRockRadius;
            return Mathf.Max(0f, radius) / rock;
        }

        /// <summary>
        /// How much larger the giant's landing is drawn than on the smallest layout: 1 at
        /// StardeathLayout.MinRadius, growing with the radius.
        /// </summary>
        internal static float StardeathLandingFactor(float radius)
        {
            float min = Mathf.Max(1f, Core.StardeathLayout.MinRadius);
            return Mathf.Max(1f, radius / min);
        }

        // -------- materials

        /// <summary>
        /// A copy of the material with each tint property moved onto the palette (the names go into
        /// tinted) and, when swapRamp is set, its remap ramp replaced by the palette's.
        /// </summary>
        internal static Material TintedCopy(Material source, Palette palette, List<string> tintedProperties, bool swapRamp)
        {
            if (!source) return null;
            var copy = new Material(source) { name = source.name + " (" + palette.name + ")" };
            foreach (string property in TintPropertyNames)
            {
                if (!copy.HasProperty(property)) continue;
                copy.SetColor(property, Recolour(copy.GetColor(property), palette));
                tintedProperties?.Add(property);
            }
            if (swapRamp && copy.HasProperty("_RemapTex") && copy.GetTexture("_RemapTex"))
            {
                copy.SetTexture("_RemapTex", palette.Ramp);
                tintedProperties?.Add("_RemapTex");
            }
            return copy;
        }

        /// <summary>
        /// The shader of the plain Cloud Remap material the recoloured copies brought with them, and
        /// that material's name as the basis; null when there is none.
        /// </summary>
        internal static Shader PlainCloudRemapShader(out string basis)
        {
            Material m = PlainBasis();
            basis = m ? m.name : "none";
            return m ? m.shader : null;
        }

        /// <summary>
        /// An additive Cloud Remap material drawing the texture through the palette's ramp, built on
        /// the plain basis; null without a basis or texture.
        /// </summary>
        internal static Material BuildFlareMaterial(string materialName, Texture2D texture, Palette palette)
        {
            Material basis = PlainBasis();
            if (!basis || !texture) return null;
            var m = new Material(basis) { name = materialName, hideFlags = HideFlags.HideAndDontSave };
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", texture);
            if (m.HasProperty("_RemapTex")) m.SetTexture("_RemapTex", palette.Ramp);
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", Color.white);
            // Plain: no cloud layer over the texture. Additive: One / One.
            if (m.HasProperty("_CloudsOn")) m.SetFloat("_CloudsOn", 0f);
            m.DisableKeyword("USE_CLOUDS");
            if (m.HasProperty("_SrcBlend")) m.SetFloat("_SrcBlend", 1f);
            if (m.HasProperty("_DstBlend")) m.SetFloat("_DstBlend", 1f);
            m.renderQueue = 3000;
            return m;
        }

        /// <summary>
        /// A Cloud Remap material from the recoloured copies: an additive one without clouds
        /// preferred, else any. Found once and kept.
        /// </summary>
        private static Material PlainBasis()
        {
            if (plainBasis) return plainBasis;
            Material any = null;
            foreach (Entry entry in entries)
            {
                if (entry.tint == null) continue;
                foreach (Material m in entry.tint.created)
                {
                    if (!m || !m.shader || m.shader.name != CloudRemapShaderName) continue;
                    if (!any) any = m;
                    bool clouds = m.HasProperty("_CloudsOn") && m.GetFloat("_CloudsOn") != 0f;
                    if (!clouds && !AlphaBlendedOrOpaque(m)) return plainBasis = m;
                }
            }
            return plainBasis = any;
        }

        /// <summary>SrcAlpha/OneMinusSrcAlpha, or a zero destination (opaque) blend.</summary>
        private static bool AlphaBlendedOrOpaque(Material m)
        {
            if (!m.HasProperty("_SrcBlend") || !m.HasProperty("_DstBlend")) return false;
            int src = Mathf.RoundToInt(m.GetFloat("_SrcBlend")), dst = Mathf.RoundToInt(m.GetFloat("_DstBlend"));
            return (src == 5 && dst == 10) || dst == 0;
        }

        // -------- the recolour pass

        /// <summary>
        /// Moves a colour onto the palette, keeping its brightness (HDR included) and alpha: saturated
        /// colours take the primary hue, whitish ones the secondary. Black stays black.
        /// </summary>
        private static Color Recolour(Color c, Palette palette)
        {
            float v = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            if (v <= 0f) return c;
            float whiteness = Mathf.Min(c.r, Mathf.Min(c.g, c.b)) / v;
            Color hue = Color.Lerp(palette.primary, palette.secondary, whiteness);
            float h = Mathf.Max(hue.r, Mathf.Max(hue.g, hue.b));
            if (h <= 0f) return c;
            return new Color(hue.r / h * v, hue.g / h * v, hue.b / h * v, c.a);
        }

        private static Gradient Recolour(Gradient gradient, Palette palette)
        {
            if (gradient == null) return null;
            GradientColorKey[] keys = gradient.colorKeys;
            for (int i = 0; i < keys.Length; i++) keys[i].color = Recolour(keys[i].color, palette);
            var result = new Gradient { mode = gradient.mode };
            result.SetKeys(keys, gradient.alphaKeys);
            return result;
        }

        private static ParticleSystem.MinMaxGradient Recolour(ParticleSystem.MinMaxGradient g, Palette palette)
        {
            switch (g.mode)
            {
                case ParticleSystemGradientMode.Color: g.color = Recolour(g.color, palette); break;
                case ParticleSystemGradientMode.TwoColors:
                    g.colorMin = Recolour(g.colorMin, palette);
                    g.colorMax = Recolour(g.colorMax, palette);
                    break;
                case ParticleSystemGradientMode.Gradient:
                case ParticleSystemGradientMode.RandomColor:
                    g.gradient = Recolour(g.gradient, palette);
                    break;
                case ParticleSystemGradientMode.TwoGradients:
                    g.gradientMin = Recolour(g.gradientMin, palette);
                    g.gradientMax = Recolour(g.gradientMax, palette);
                    break;
            }
            return g;
        }

        /// <summary>
        /// Recolours a copied effect in place: its materials (as instances, distortion left alone;
        /// alpha-blended or opaque Cloud Remap materials keep their own ramp, whose alpha draws their
        /// shape), particle colours, lights and trails.
        /// </summary>
        private static TintReport Retint(GameObject root, Palette palette)
        {
            var report = new TintReport();
            var copies = new Dictionary<Material, Material>();
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material m = materials[i];
                    if (!m) continue;
                    if (copies.TryGetValue(m, out Material done)) { materials[i] = done; changed = true; continue; }
                    if (m.shader && m.shader.name.IndexOf("Distortion", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        report.distortionSkipped++;
                        continue;
                    }
                    bool cloudRemap = m.shader && m.shader.name == CloudRemapShaderName;
                    bool keepRamp = cloudRemap && AlphaBlendedOrOpaque(m);
                    if (keepRamp) report.blendedRampsKept++;
                    var tinted = new List<string>();
                    Material copy = TintedCopy(m, palette, tinted, !keepRamp);
                    if (tinted.Count == 0)
                    {
                        report.untouched++;
                        Object.Destroy(copy);
                        continue;
                    }
                    foreach (string property in tinted) report.Took(property);
                    report.materialInstances++;
                    report.created.Add(copy);
                    report.details.Add($"{renderer.name}/{m.name} ({(m.shader ? m.shader.name : "no shader")}): {string.Join(",", tinted)}");
                    copies[m] = copy;
                    materials[i] = copy;
                    changed = true;
                }
                if (changed) renderer.sharedMaterials = materials;
            }
            foreach (ParticleSystem system in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                report.particleSystems++;
                ParticleSystem.MainModule main = system.main;
                main.startColor = Recolour(main.startColor, palette);
                ParticleSystem.ColorOverLifetimeModule overLifetime = system.colorOverLifetime;
                if (overLifetime.enabled)
                {
                    overLifetime.color = Recolour(overLifetime.color, palette);
                    report.colourOverLifetime++;
                }
                ParticleSystem.ColorBySpeedModule bySpeed = system.colorBySpeed;
                if (bySpeed.enabled)
                {
                    bySpeed.color = Recolour(bySpeed.color, palette);
                    report.colourBySpeed++;
                }
                ParticleSystem.TrailModule trails = system.trails;
                if (trails.enabled)
                {
                    trails.colorOverLifetime = Recolour(trails.colorOverLifetime, palette);
                    trails.colorOverTrail = Recolour(trails.colorOverTrail, palette);
                    report.particleTrails++;
                }
            }
            foreach (Light light in root.GetComponentsInChildren<Light>(true))
            {
                light.color = Recolour(light.color, palette);
                report.lights++;
            }
            foreach (TrailRenderer trail in root.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.colorGradient = Recolour(trail.colorGradient, palette);
                report.trails++;
            }
            return report;
        }
    }
}
