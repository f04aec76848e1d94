/*
 * Builds, caches and tunes the shared assets of the cinematic cutscenes: color-grade and chromatic
 * aberration post-process profiles, procedurally drawn speed-line and flare textures, flare and
 * cube materials, and a quad and cube mesh. MatchStage reads the camera's current ColorGrading
 * into the stage fields, then ApplyLooks rewrites each profile already built through ApplyLook and
 * SetMixer. The result is each look layered on the stage's own grade. Every asset is created
 * lazily in its getter and cached in a static field. The knobs at the end are plain mutable
 * statics, so built profiles and the cube material only pick up new values through ApplyLooks or
 * ApplyCubeLook.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

namespace PhainonMod.Components
{
    // Shared assets and knobs of the cinematic cutscenes: the color grades (applied relative to
    // the current stage's own grading), the speed lines and flare textures, the flare and cube
    // materials and meshes.
    internal static class CinematicFx
    {
        // The stage's grading, matched from the camera's post-process layer; the looks are
        // applied relative to it.
        private static float stageContrast;
        private static float stageSaturation;
        private static float stageTemperature;
        /// <summary>
        /// Name of the scene whose match was last logged; MatchStage compares it with the active
        /// scene so the grading line is logged once per change of scene name.
        /// </summary>
        private static string stageLogged;
        /// <summary>
        /// Row-major 3x3 in percent: index row*3+column, rows are outputs and columns inputs, so
        /// the diagonal entries 0, 4 and 8 hold 100 for identity.
        /// </summary>
        private static readonly float[] stageMixer = { 100f, 0f, 0f, 0f, 100f, 0f, 0f, 0f, 100f }; // identity until matched

        /// <summary>
        /// Side of the square speed-line texture in pixels; BuildSpeedLines allocates size*size
        /// alpha bytes and as many Color32 pixels, so raising it grows memory quadratically.
        /// </summary>
        private const int LinesSize = 2048;
        /// <summary>
        /// Number of streaks drawn, each with its own random angle, start, width and peak alpha.
        /// </summary>
        private const int LinesCount = 90;

        // The cinematics' color grades, one per look, and the chromatic aberration profile.
        private static PostProcessProfile gold;
        private static PostProcessProfile red;
        private static PostProcessProfile aberration;

        // Speed lines: white streaks radiating from the screen center.
        private static Texture2D lines;

        internal const string ChestEntry = "Chest";

        internal const string HandEntry = "HandR";

        // The flares: bright core, soft halo and thin rays, fading to transparent black at the edges.
        private const int FlareSize = 512;
        /// <summary>
        /// Number of rays in the flare; BuildFlare makes even-indexed rays long and odd-indexed
        /// rays short.
        /// </summary>
        private const int FlareRays = 10;
        private static Texture2D flare;

        // The flare materials, built once on first use.
        private static Material goldFlare;
        private static Material redFlare;
        /// <summary>
        /// Set before the build is attempted, so a failed build is not retried and both flare
        /// getters keep returning whatever came back, possibly null.
        /// </summary>
        private static bool flareMaterialsLooked;

        /// <summary>
        /// Passed to BuildFlareMaterial for the red flare; the gold flare uses
        /// PhainonEffects.PhainonPalette instead.
        /// </summary>
        private static readonly Visuals.Palette RedFlarePalette = new Visuals.Palette(
            "CinematicRed",
            new Color(0.85f, 0.08f, 0.05f),
            new Color(1f, 0.6f, 0.5f),
            new Color(1f, 0.3f, 0.2f));

        // The Final Hit cubes: an HGStandard material, built once on first use, and the shared meshes.
        private static Material cube;
        /// <summary>
        /// Once-only guard like flareMaterialsLooked: after the first attempt CubeMaterial never
        /// tries again, even if the shader shows up later or the material is destroyed.
        /// </summary>
        private static bool cubeLooked;
        private static Mesh quadMesh;
        private static Mesh cubeMesh;

        /// <summary>
        /// Returns the cached grade profile for a look, building it on first request from the
        /// current stage match and knobs. Any look other than Gold gets the red profile. Later
        /// stage matches reach the cached profiles through ApplyLooks, not through this method.
        /// </summary>
        internal static PostProcessProfile Profile(CinematicLook look)
        {
            if (look == CinematicLook.Gold)
            {
                if (!gold)
                {
                    gold = NewProfile("PhainonCinematicGold", true);
                    ApplyLook(gold, look);
                }
                return gold;
            }
            if (!red)
            {
                red = NewProfile("PhainonCinematicRed", true);
                ApplyLook(red, look);
            }
            return red;
        }

        /// <summary>
        /// A profile with chromatic aberration only, no grading or vignette; its intensity starts
        /// at AberrationMax and is refreshed by ApplyLooks.
        /// </summary>
        internal static PostProcessProfile AberrationProfile
        {
            get
            {
                if (!aberration)
                {
                    aberration = NewProfile("PhainonCinematicAberration", false);
                    ChromaticAberration ca = aberration.AddSettings<ChromaticAberration>();
                    ca.enabled.Override(true);
                    ca.intensity.Override(AberrationMax);
                }
                return aberration;
            }
        }

        /// <summary>
        /// Runtime profile instance. HideAndDontSave keeps it out of the hierarchy and away from
        /// unloading of unused assets, so the static cache stays valid across scene loads.
        /// </summary>
        private static PostProcessProfile NewProfile(string name, bool grade)
        {
            PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.name = name;
            profile.hideFlags = HideFlags.HideAndDontSave;
            if (grade)
            {
                // Only the overridden parameters apply on top of the destination stage.
                profile.AddSettings<ColorGrading>().enabled.Override(true);
                profile.AddSettings<Vignette>().enabled.Override(true);
            }
            return profile;
        }

        /// <summary>
        /// Writes one look's overrides into a grade profile, relative to the matched stage values.
        /// Example with the gold knobs and an ungraded stage: filter (1.2, 1.1, 0.95) times white
        /// times 2^0 gives colorFilter (1.2, 1.1, 0.95), and temperature 0 + 10 gives 10.
        /// </summary>
        private static void ApplyLook(PostProcessProfile profile, CinematicLook look)
        {
            bool gold = look == CinematicLook.Gold;
            ColorGrading grading;
            if (profile.TryGetSettings(out grading))
            {
                // The filter multiplies the stage's own (white where the stage has no grading),
                // with the exposure folded in.
                Color filter = gold ? GoldFilter : RedFilter;
                float exposure = Mathf.Pow(2f, gold ? GoldExposure : RedExposure);
                grading.colorFilter.Override(new Color(stageFilter.r * filter.r * exposure, stageFilter.g * filter.g * exposure, stageFilter.b * filter.b * exposure, 1f));
                grading.postExposure.overrideState = false; // folded into the filter: 2^stops

                // Offsets are added to the stage's values and clamped to the parameters' -100..100
                // range; a stage contrast of 98 plus RedContrast 5 gives 100, not 103.
                grading.saturation.Override(Mathf.Clamp(stageSaturation + (gold ? GoldSaturation : RedSaturation), -100f, 100f));
                grading.contrast.Override(Mathf.Clamp(stageContrast + (gold ? GoldContrast : RedContrast), -100f, 100f));
                grading.temperature.Override(Mathf.Clamp(stageTemperature + (gold ? GoldTemperature : RedTemperature), -100f, 100f));
                // Uses the same look choice as above; with GoldMix 0 the gold profile's mixer is
                // just the stage's own mixer.
                SetMixer(grading, gold ? GoldMix : RedMix, gold ? GoldMixTint : RedMixTint);
            }

            Vignette vignette;
            if (profile.TryGetSettings(out vignette))
            {
                float strength = gold ? GoldVignette : RedVignette;
                // A strength of 0 or less clears the override flags, so this profile contributes
                // no vignette and whatever lower-priority volumes set stays in effect.
                bool on = strength > 0f;
                vignette.enabled.overrideState = on;
                vignette.color.Override(gold ? GoldVignetteColor : RedVignetteColor);
                vignette.color.overrideState = on;
                vignette.intensity.Override(strength);
                vignette.intensity.overrideState = on;
            }
        }

        // Re-applies the knobs to the profiles built so far and tells the volumes their
        // settings changed.
        internal static void ApplyLooks()
        {
            // Only profiles already built are touched; ones not yet requested read the current
            // knobs and stage values when Profile builds them.
            if (gold)
            {
                ApplyLook(gold, CinematicLook.Gold);
            }
            if (red)
            {
                ApplyLook(red, CinematicLook.Red);
            }
            ChromaticAberration ca;
            if (aberration && aberration.TryGetSettings(out ca))
            {
                ca.intensity.Override(AberrationMax);
            }
            // Announces that the profiles' settings changed in place, since the overrides were
            // edited on existing objects rather than on new ones.
            PostProcessVolume.DispatchVolumeSettingsChangedEvent();
        }

        /// <summary>
        /// Built on first access and cached; the same texture is returned on every later call while
        /// it exists.
        /// </summary>
        internal static Texture2D SpeedLines
        {
            get
            {
                if (!lines)
                {
                    lines = BuildSpeedLines();
                }
                return lines;
            }
        }

        /// <summary>
        /// White until a stage is matched, so the filter multiplication in ApplyLook leaves the
        /// look's own filter unchanged.
        /// </summary>
        private static Color stageFilter = Color.white;

        // Push channels through the BT.709 luma basis so changing the colors does not change
        // brightness, and blend with the destination stage's mixer coefficients.
        private static void SetMixer(ColorGrading grading, float mix, Color tint)
        {
            // mix runs from 0 (mixer left at the stage's) to 1 (each output fully replaced by
            // luminance times its tint channel).
            mix = Mathf.Clamp01(mix);
            float tr = tint.r, tg = tint.g, tb = tint.b;
            float lum = 0.2126f * tr + 0.7152f * tg + 0.0722f * tb;
            // Dividing by the tint's luminance makes pushed gray keep its brightness: for an input
            // with all channels equal to g, each output is g times the tint's normalized channel,
            // whose luminance is g again. A black tint cannot be normalized, so the mix is
            // switched off instead.
            if (lum > 0.0001f)
            {
                tr /= lum; tg /= lum; tb /= lum; // normalized to unit luminance
            }
            else
            {
                mix = 0f;
            }

            float[] push = { tr, tg, tb };
            float[] y = { 0.2126f, 0.7152f, 0.0722f };
            float[] tinted = new float[9]; // rows are outputs, columns inputs
            for (int o = 0; o < 3; o++)
            {
                for (int i = 0; i < 3; i++)
                {
                    // tinted = (1 - mix) * I + mix * push * y. Example, RedMix 0.5 with tint (2.6,
                    // 0.5, 0.45): luminance is about 0.943, so push is about (2.758, 0.530,
                    // 0.477). The red row becomes about (0.793, 0.986, 0.100).
                    tinted[o * 3 + i] = (o == i ? 1f - mix : 0f) + mix * push[o] * y[i];
                }
            }

            // Combine with the matched stage's mixer (percentages, identity at 100).
            float[] blended = new float[9];
            // Matrix product tinted x stageMixer, so the stage's mixer acts on the input first and
            // the tint acts on its result. The fractions in tinted times the percentages in
            // stageMixer give percentages: with an identity stage the red row above becomes about
            // 79.3, 98.6 and 10.0.
            for (int o = 0; o < 3; o++)
            {
                for (int c = 0; c < 3; c++)
                {
                    float v = 0f;
                    for (int i = 0; i < 3; i++)
                    {
                        v += tinted[o * 3 + i] * stageMixer[i * 3 + c];
                    }
                    // -200..200 is the range of ColorGrading's channel mixer parameters.
                    blended[o * 3 + c] = Mathf.Clamp(v, -200f, 200f);
                }
            }

            // Row-major order: entries 0-2 are the red output, 3-5 green and 6-8 blue, each taking
            // red, green and blue input in turn.
            grading.mixerRedOutRedIn.Override(blended[0]);
            grading.mixerRedOutGreenIn.Override(blended[1]);
            grading.mixerRedOutBlueIn.Override(blended[2]);
            grading.mixerGreenOutRedIn.Override(blended[3]);
            grading.mixerGreenOutGreenIn.Override(blended[4]);
            grading.mixerGreenOutBlueIn.Override(blended[5]);
            grading.mixerBlueOutRedIn.Override(blended[6]);
            grading.mixerBlueOutGreenIn.Override(blended[7]);
            grading.mixerBlueOutBlueIn.Override(blended[8]);
        }

        // Matches the stage's grading from the camera's post-process layer while no cinematic
        // grade is live, re-applies the looks, and logs the match once per scene.
        internal static void MatchStage(Camera cam)
        {
            // Skipped while a cinematic grade is live, because the settings read back from the
            // layer would then include that grade and the looks would compound on themselves.
            if (CinematicGradeVolume.LiveGrades > 0 || !cam)
            {
                return;
            }
            PostProcessLayer layer = cam.GetComponent<PostProcessLayer>();
            ColorGrading stage = layer ? layer.GetSettings<ColorGrading>() : null;
            if (!stage)
            {
                return;
            }

            // A stage with grading disabled is treated as neutral: white filter, zero offsets and
            // identity mixer, so the looks apply as their plain knob values.
            bool graded = stage.enabled.value;
            stageFilter = graded ? stage.colorFilter.value : Color.white;
            stageContrast = graded ? stage.contrast.value : 0f;
            stageSaturation = graded ? stage.saturation.value : 0f;
            stageTemperature = graded ? stage.temperature.value : 0f;
            FloatParameter[] chans =
            {
                stage.mixerRedOutRedIn, stage.mixerRedOutGreenIn, stage.mixerRedOutBlueIn,
                stage.mixerGreenOutRedIn, stage.mixerGreenOutGreenIn, stage.mixerGreenOutBlueIn,
                stage.mixerBlueOutRedIn, stage.mixerBlueOutGreenIn, stage.mixerBlueOutBlueIn
            };
            bool identity = true; // for the log
            for (int i = 0; i < 9; i++)
            {
                // i % 4 == 0 picks indices 0, 4 and 8, the diagonal of the 3x3 mixer.
                stageMixer[i] = graded ? chans[i].value : (i % 4 == 0 ? 100f : 0f);
                // The 0.01 tolerance only decides whether the log says "identity" or prints all
                // nine values.
                identity &= Mathf.Abs(stageMixer[i] - (i % 4 == 0 ? 100f : 0f)) < 0.01f;
            }
            // Runs on every successful match, even when nothing changed, so each call also
            // re-sends the settings-changed event.
            ApplyLooks();

            string scene = SceneManager.GetActiveScene().name;
            // Keyed by scene name only: reloading the same scene is not logged again, but passing
            // through another scene and back is.
            if (scene != stageLogged)
            {
                stageLogged = scene;
                string g = graded
                    ? $"{stage.gradingMode.value} {stage.tonemapper.value}, exposure {stage.postExposure.value:0.##}, "
                      + $"contrast {stageContrast:0.#}, saturation {stageSaturation:0.#}, temperature {stageTemperature:0.#}, "
                      + $"filter ({stageFilter.r:0.##}, {stageFilter.g:0.##}, {stageFilter.b:0.##}), "
                      + $"mixer {(identity ? "identity" : string.Join(" ", stageMixer))}"
                    : "off";
                Log.Info("Cinematic grade: " + scene + " grading " + g + "; the looks are relative to it");
            }
        }

        /// <summary>
        /// Draws LinesCount white streaks into an alpha-only mask, seeded with 1408 so every build
        /// gives the same pattern. Each streak runs outward from a random start at 25-45% of the
        /// half size. It is sampled every half pixel, widening with sqrt(t) and fading in over its
        /// first 35%.
        /// </summary>
        private static Texture2D BuildSpeedLines()
        {
            int size = LinesSize;
            float center = size * 0.5f;

            byte[] alpha = new byte[size * size];
            System.Random rng = new System.Random(1408);
            for (int s = 0; s < LinesCount; s++)
            {
                float angle = (float)(rng.NextDouble() * Mathf.PI * 2.0);
                float start = center * Mathf.Lerp(0.25f, 0.45f, (float)rng.NextDouble());
                // With size 2048 the center is 1024 and the end is 1454, just past the corner
                // distance of about 1448, so streaks leave the texture on every side.
                float end = center * 1.42f; // off the corners
                float width = Mathf.Lerp(1.5f, 6f, (float)rng.NextDouble());
                float peak = Mathf.Lerp(0.35f, 0.9f, (float)rng.NextDouble());

                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector2 normal = new Vector2(-dir.y, dir.x);
                for (float d = start; d <= end; d += 0.5f)
                {
                    float t = (d - start) / (end - start);
                    float halfWidth = width * Mathf.Sqrt(t) * 0.5f;
                    float a = peak * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.35f));
                    Vector2 p = new Vector2(center, center) + dir * d;
                    int reach = Mathf.CeilToInt(halfWidth + 1f);
                    for (int o = -reach; o <= reach; o++)
                    {
                        // Anti-aliasing across the streak: with halfWidth 2, offset 2 gets
                        // coverage 0.5, offset 1 gets 1, and offset 3 is skipped.
                        float coverage = Mathf.Clamp01(halfWidth + 0.5f - Mathf.Abs(o));
                        if (coverage <= 0f)
                        {
                            continue;
                        }
                        Vector2 px = p + normal * o;
                        int ix = Mathf.RoundToInt(px.x);
                        int iy = Mathf.RoundToInt(px.y);
                        if (ix < 0 || iy < 0 || ix >= size || iy >= size)
                        {
                            continue;
                        }
                        byte value = (byte)Mathf.Clamp(Mathf.RoundToInt(a * coverage * 255f), 0, 255);
                        int index = iy * size + ix;
                        // Where streaks overlap, or half-pixel steps hit the same pixel, the
                        // brighter value wins instead of adding up.
                        if (value > alpha[index])
                        {
                            alpha[index] = value;
                        }
                    }
                }
            }

            Color32[] pixels = new Color32[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(255, 255, 255, alpha[i]);
            }

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "PhainonSpeedLines" };
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.hideFlags = HideFlags.HideAndDontSave;
            texture.SetPixels32(pixels);
            // No mipmaps; the second argument drops the CPU-side copy, so the texture can no
            // longer be read or edited by script.
            texture.Apply(false, true);
            return texture;
        }

        // The flares' materials, built on first use.
        internal static Material GoldFlare
        {
            get
            {
                BuildFlareMaterials();
                return goldFlare;
            }
        }

        internal static Material RedFlare
        {
            get
            {
                BuildFlareMaterials();
                return redFlare;
            }
        }

        /// <summary>
        /// Shared by both flare getters; the flag makes the one attempt build both materials
        /// together from the same flare texture.
        /// </summary>
        private static void BuildFlareMaterials()
        {
            if (flareMaterialsLooked)
            {
                return;
            }
            flareMaterialsLooked = true;
            Texture2D texture = FlareTexture;
            goldFlare = Visuals.PhainonEffects.BuildFlareMaterial("matPhainonCinematicFlareGold", texture, Visuals.PhainonEffects.PhainonPalette);
            redFlare = Visuals.PhainonEffects.BuildFlareMaterial("matPhainonCinematicFlareRed", texture, RedFlarePalette);
            // One warning for the one attempt; after it, a null material stays null for the rest
            // of the session.
            if (!goldFlare || !redFlare)
            {
                Log.Warning("Cinematic effects: no plain Cloud Remap material for the flares; the chest/hand flares and the sun are off");
            }
        }

        internal static Texture2D FlareTexture
        {
            get
            {
                if (!flare)
                {
                    flare = BuildFlare();
                }
                return flare;
            }
        }

        /// <summary>
        /// Renders a white core, a faint halo and FlareRays tapered rays, seeded with 1408 for a
        /// fixed result. Radius r is normalized so 1 is the middle of an edge. The same value goes
        /// into RGB and alpha, so the rim fades to transparent black.
        /// </summary>
        private static Texture2D BuildFlare()
        {
            int size = FlareSize;

            System.Random rng = new System.Random(1408);
            float[] rayAngle = new float[FlareRays];
            float[] rayLength = new float[FlareRays]; // alternating long/short
            float[] rayWidth = new float[FlareRays];
            for (int i = 0; i < FlareRays; i++)
            {
                // Rays sit in even 36° slots (for 10 rays), each jittered by up to a quarter slot,
                // 9°, either way.
                rayAngle[i] = (i + (float)rng.NextDouble() * 0.5f - 0.25f) * Mathf.PI * 2f / FlareRays;
                // Lengths in normalized radius: even rays 0.8-0.98, odd rays 0.4-0.65.
                rayLength[i] = (i % 2 == 0 ? 0.8f : 0.4f) + (float)rng.NextDouble() * (i % 2 == 0 ? 0.18f : 0.25f);
                // Angular half-width in radians at the base, 0.05-0.11; it narrows linearly to
                // zero at the ray's tip.
                rayWidth[i] = 0.05f + (float)rng.NextDouble() * 0.06f;
            }

            Color32[] pixels = new Color32[size * size];
            float center = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x + 0.5f - center) / center;
                    float dy = (y + 0.5f - center) / center;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float a = Mathf.Atan2(dy, dx);
                    // At the center the core is 1, so the pixel is 255. At r = 0.35 the core has
                    // died out and the halo gives 0.22/e, about 0.081, or 21.
                    float core = Mathf.Exp(-(r / 0.09f) * (r / 0.09f));
                    float halo = 0.22f * Mathf.Exp(-(r / 0.35f) * (r / 0.35f));
                    float rays = 0f;
                    for (int i = 0; i < FlareRays; i++)
                    {
                        if (r >= rayLength[i])
                        {
                            continue;
                        }
                        float falloff = 1f - r / rayLength[i];
                        float angleOff = Mathf.Abs(Mathf.DeltaAngle(a * Mathf.Rad2Deg, rayAngle[i] * Mathf.Rad2Deg)) * Mathf.Deg2Rad;
                        float width = rayWidth[i] * falloff;
                        if (angleOff < width)
                        {
                            float across = 1f - angleOff / width;
                            // Overlapping rays take the maximum; across squared sharpens the ray's
                            // sides and falloff^1.5 dims it toward the tip.
                            rays = Mathf.Max(rays, across * across * Mathf.Pow(falloff, 1.5f));
                        }
                    }
                    // 1 up to r = 0.85 and 0 from r = 1, so the corners and the clamped border are
                    // fully black and transparent.
                    float blackOut = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.85f, 1f, r)); // fades to black at the edges
                    byte v = (byte)Mathf.RoundToInt(Mathf.Clamp01(core + halo + rays * 0.85f) * blackOut * 255f);
                    pixels[y * size + x] = new Color32(v, v, v, v);
                }
            }

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, true) { name = "texPhainonCinematicFlare" };
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.hideFlags = HideFlags.HideAndDontSave;
            texture.SetPixels32(pixels);
            // Unlike the speed lines, this texture builds mipmaps before its CPU copy is released.
            texture.Apply(true, true);
            return texture;
        }

        // A centered unit quad with back-facing normals, two triangles.
        internal static Mesh Quad
        {
            get
            {
                if (!quadMesh)
                {
                    Mesh mesh = new Mesh();
                    mesh.name = "PhainonCinematicQuad";
                    mesh.hideFlags = HideFlags.HideAndDontSave;
                    mesh.vertices = new[]
                    {
                        new Vector3(-0.5f, -0.5f, 0f),
                        new Vector3(0.5f, -0.5f, 0f),
                        new Vector3(0.5f, 0.5f, 0f),
                        new Vector3(-0.5f, 0.5f, 0f)
                    };
                    mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
                    mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
                    mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
                    mesh.triangles = new[] { 0, 3, 2, 0, 2, 1 };
                    quadMesh = mesh;
                }
                return quadMesh;
            }
        }

        internal static Mesh CubeMesh
        {
            get
            {
                // Borrows the cube primitive's built-in shared mesh. DestroyImmediate removes the
                // temporary object, collider included, at once instead of at the end of the frame;
                // the shared mesh does not belong to that object, so it stays valid.
                if (!cubeMesh)
                {
                    // A Unity primitive's mesh.
                    GameObject proto = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cubeMesh = proto.GetComponent<MeshFilter>().sharedMesh;
                    UnityEngine.Object.DestroyImmediate(proto);
                }
                return cubeMesh;
            }
        }

        internal static Material CubeMaterial
        {
            get
            {
                // Built at most once; a missing shader leaves the result null for good, with one
                // warning.
                if (!cube && !cubeLooked)
                {
                    cubeLooked = true;
                    Shader shader = Modules.Materials.HGStandard;
                    if (shader)
                    {
                        cube = new Material(shader) { name = "matPhainonCinematicCube", hideFlags = HideFlags.HideAndDontSave };
                        ApplyCubeLook();
                    }
                    else
                    {
                        Log.Warning("Cinematic effects: no HGStandard shader; the Final Hit cubes are off");
                    }
                }
                return cube;
            }
        }

        // Re-applies the cube knobs to the material.
        internal static void ApplyCubeLook()
        {
            // A no-op until CubeMaterial has built the material. White textures make the cube's
            // color and emission come from the knobs alone.
            if (!cube)
            {
                return;
            }
            SetTex(cube, "_MainTex", Texture2D.whiteTexture);
            SetColor(cube, "_Color", CubeColor);
            SetTex(cube, "_EmTex", Texture2D.whiteTexture);
            SetColor(cube, "_EmColor", CubeEmission);
            SetFloat(cube, "_EmPower", CubeEmPower);
            SetFloat(cube, "_Smoothness", 0.3f);
            SetFloat(cube, "_SpecularStrength", 0.2f);
        }

        // Only properties the shader has are set.
        private static void SetTex(Material m, string property, Texture value)
        {
            if (m.HasProperty(property))
            {
                m.SetTexture(property, value);
            }
        }

        private static void SetColor(Material m, string property, Color value)
        {
            if (m.HasProperty(property))
            {
                m.SetColor(property, value);
            }
        }

        private static void SetFloat(Material m, string property, float value)
        {
            if (m.HasProperty(property))
            {
                m.SetFloat(property, value);
            }
        }

        // The model's named child (a bone socket), null when absent.
        internal static Transform ModelChild(CharacterBody body, string entry)
        {
            // Each link is checked in turn, so a missing body, model locator, model or
            // ChildLocator yields null rather than throwing.
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(entry) : null;
        }

        // The body's facing on the ground plane (the model's held direction, then the character
        // direction, then identity).
        internal static Quaternion FlatFacing(CharacterBody body)
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            Vector3 facing = model ? Vector3.ProjectOnPlane(model.forward, Vector3.up) : Vector3.zero;
            // A squared length under 1E-4, a length under 0.01, happens when the model looks
            // nearly straight up or down; the character direction is then used instead.
            if (facing.sqrMagnitude < 1E-4f && body && body.characterDirection)
            {
                facing = body.characterDirection.forward;
            }
            // Identity when neither source gives a usable direction, for instance with a null
            // body.
            return facing.sqrMagnitude > 1E-4f ? Quaternion.LookRotation(facing.normalized, Vector3.up) : Quaternion.identity;
        }

        // Gold look.
        internal static Color GoldFilter = new Color(1.2f, 1.1f, 0.95f);
        /// <summary>
        /// Stops of exposure: ApplyLook multiplies the filter by 2^stops, so 1 doubles it and -1
        /// halves it.
        /// </summary>
        internal static float GoldExposure = 0f;
        internal static float GoldSaturation = 0f;
        internal static float GoldContrast = 0f;
        /// <summary>
        /// Added to the stage's temperature and clamped to -100..100 in ApplyLook.
        /// </summary>
        internal static float GoldTemperature = 10f;
        // Gold vignette: golden, off by default.
        internal static Color GoldVignetteColor = new Color(0.35f, 0.2f, 0f);
        /// <summary>
        /// At 0 ApplyLook clears the gold vignette's overrides entirely.
        /// </summary>
        internal static float GoldVignette = 0f;

        // Red look.
        internal static Color RedFilter = new Color(1.45f, 0.8f, 0.72f);
        internal static float RedExposure = 0f;
        internal static float RedSaturation = 0f;
        internal static float RedContrast = 5f;
        internal static float RedTemperature = 0f;
        // Red vignette: dark red, strength 0.2.
        internal static Color RedVignetteColor = new Color(0.25f, 0f, 0f);
        /// <summary>
        /// Above 0, so the red profile overrides the vignette's enabled flag, color and intensity.
        /// </summary>
        internal static float RedVignette = 0.2f;
        // Crossover mix toward a tint, per look; the gold look's is off.
        internal static float RedMix = 0.5f;
        /// <summary>
        /// SetMixer normalizes this to unit luminance, so only the ratio between channels matters,
        /// not the overall magnitude.
        /// </summary>
        internal static Color RedMixTint = new Color(2.6f, 0.5f, 0.45f);
        /// <summary>
        /// 0 makes the tinted matrix the identity, so the gold profile's mixer equals the matched
        /// stage's.
        /// </summary>
        internal static float GoldMix = 0f;
        internal static Color GoldMixTint = new Color(1.6f, 1f, 0.45f);

        // The chromatic aberration's peak intensity.
        internal static float AberrationMax = 1f;

        // The cinematic volumes' priority.
        internal static float GradePriority = 90f;

        // The transform cutscene.
        internal static float TransformFlashAt = 0.65f;
        internal static Color TransformFlashColor = new Color(1f, 0.95f, 0.8f);
        internal static float TransformFlashPeak = 0.9f;
        internal static float TransformFlashRamp = 0.03f;
        internal static float TransformFlashHold = 0.04f;
        internal static float TransformFlashFade = 0.3f;
        internal static Color TransformLinesTint = new Color(1f, 0.9f, 0.6f);
        internal static float TransformAberration = 0.6f;
        internal static float TransformAberrationTime = 0.6f;
        internal static float TransformGradeIn = 0.15f;

        // The reveal.
        internal static Color RevealFlashColor = Color.white;
        internal static float RevealFlashPeak = 1f;

        internal static float TransformFlashHdr = 1f;
        internal static float RevealFlashHdr = 1f;

        internal static float RevealFlashRamp = 0.02f;
        internal static float HitFlashHdr = 1.5f;
        internal static float RevealFlashHold = 0.05f;

        internal static float RevealFlashFade = 0.35f;
        internal static float LinesHdr = 3f;

        // The Final Hit.
        internal static float FinalHitGradeIn = 0.1f;
        internal static float FinalHitBlackAt = 0.75f;
        internal static float FinalHitBlackPeak = 1f;
        internal static float FinalHitBlackRamp = 0.03f;

        internal static float FinalHitBlackHold = 0.02f;
        internal static float FinalHitBlackFade = 0.06f;

        internal static float HitGradeOut = 0.1f;
        internal static Color HitFlashColor = Color.white;
        internal static float HitFlashPeak = 1f;
        internal static float HitFlashRamp = 0.02f;
        internal static float HitFlashHold = 0.06f;
        internal static float HitFlashFade = 0.4f;

        internal static Color HitLinesTint = new Color(1f, 0.85f, 0.85f);

        // The form-end camera shot.
        internal static float FormEndShotFov = 40f;
        internal static float FormEndShotSide = 0f;
        internal static float FormEndShotStartDistance = 3.1f;
        internal static float FormEndShotStartHeight = 0.7f;
        internal static float FormEndShotStartAim = 1.45f;
        internal static float FormEndShotSettleAt = 1.5f;
        internal static float FormEndShotDistance = 4f;
        internal static float FormEndShotHeight = 0.6f;
        internal static float FormEndShotAim = 0.95f;
        internal static float FormEndShotEndAt = 2f;
        internal static float FormEndShotEndDistance = 4.2f;
        internal static float LinesDuration = 0.45f;
        internal static float LinesFadeIn = 0.06f;
        internal static float LinesScaleTo = 1.35f;
        internal static float LinesOpacity = 0.85f;

        // The chest flare.
        internal static string ChestFlareEntry = "HandR";
        internal static float ChestFlareAt = 0.4f;
        internal static float ChestFlareEndAt = 0.65f;
        internal static float ChestFlareFade = 0.1f;

        internal static float ChestFlareSizeFrom = 0.1f;
        internal static float ChestFlareSizeTo = 0.8f;
        internal static float ChestFlarePull = 0.25f;
        internal static Color ChestFlareTint = new Color(1f, 0.85f, 0.45f);

        internal static float ChestFlareLight = 10f;
        internal static float ChestFlareLightRange = 4f;

        // The sun and the floor light.
        internal static float SunSize = 22f;
        internal static float SunBehind = 8f;
        internal static float SunFadeIn = 0.2f;
        internal static float SunFadeOut = 0.1f;
        internal static Color SunTint = new Color(1f, 0.8f, 0.4f);
        internal static float SunSpin = 6f;
        internal static Color FloorLightColor = new Color(1f, 0.15f, 0.08f);
        internal static float FloorLightIntensity = 4f;
        internal static float FloorLightRange = 15f;
        internal static float FloorLightHeight = 0.5f;

        // The ground cube scatter.
        internal static int GroundCubes = 30;
        internal static float GroundCubeMin = 0.3f;
        internal static float GroundCubeMax = 1.4f;
        internal static float GroundInner = 2f;
        internal static float GroundOuter = 14f;
        internal static float GroundFrontShare = 0.7f;
        internal static float GroundRiseTime = 0.8f;
        internal static float GroundRiseStagger = 0.25f;

        internal static float GroundRiseMin = 0.5f;
        internal static float GroundRiseMax = 6f;

        // Cube motion.
        internal static float CubeDrift = 0.4f;
        internal static float CubeSpin = 40f;

        // The close cubes.
        internal static int CloseCubes = 12;
        internal static float CloseCubeMin = 0.2f;
        internal static float CloseCubeMax = 0.7f;
        internal static float CloseInner = 1.5f;
        internal static float CloseOuter = 4f;
        internal static float CloseFrontGap = 60f;
        internal static float CloseLow = -0.5f;
        internal static float CloseHigh = 1.5f;
        internal static float CloseScaleIn = 0.1f;
        internal static float CloseOrbit = 15f;
        internal static float CubeShrink = 0.4f;

        // The cubes' material look.
        internal static Color CubeColor = new Color(0.03f, 0.025f, 0.025f);
        /// <summary>
        /// Written to _EmColor together with the white _EmTex, and scaled by _EmPower where the
        /// shader has those properties.
        /// </summary>
        internal static Color CubeEmission = new Color(0.06f, 0f, 0f);
        /// <summary>
        /// Sent as _EmPower only if the HGStandard material exposes that property.
        /// </summary>
        internal static float CubeEmPower = 1f;
        internal static float CubeWatchdog = 8f;

        // The hand socket flare.
        internal static float HandFlareAt = 1.15f;
        internal static float HandFlareSizeFrom = 0.2f;
        internal static float HandFlareSizeTo = 3.5f;
        internal static float HandFlarePop = 2.2f;
        internal static float HandFlarePopTime = 0.12f;
        internal static Color HandFlareTint = new Color(1f, 0.85f, 0.8f);
        internal static Color HandFlareLightColor = new Color(1f, 0.55f, 0.5f);

        internal static float HandFlareLight = 12f;
        internal static float HandFlareLightRange = 6f;
        internal static float HandFlarePull = 0.15f;

        // The flares' spin, in degrees per second.
        internal static float FlareSpin = 25f;
    }
}
