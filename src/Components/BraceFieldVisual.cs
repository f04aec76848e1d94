/*
 * Shows a sphere mesh around a character that grows from nothing to a given radius and then fades
 * away. Begin picks the sun or grav mesh and material, builds a bare mesh object at the body, and
 * attaches this component with the scale that maps the mesh's largest half-extent to the requested
 * radius; if anything is missing it returns null, logging a reason the first time. Each LateUpdate
 * follows the body, grows along the chosen curve over ExpandSeconds, and once End is called or the
 * show time passes, fades over FadeSeconds and destroys itself. With a _TintColor property the
 * fade lowers alpha, otherwise it shrinks the scale.
 */
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// The brace field: the sun or grav sphere on the brace, expanding while the spell gathers. The
    /// mesh is the loaded source's own; the gather is this component growing it each frame over
    /// <see cref="ExpandSeconds"/> with a squared-in ease, so it reads as charging; End fades it over
    /// <see cref="FadeSeconds"/> and removes it.
    /// </summary>
    public class BraceFieldVisual : MonoBehaviour
    {
        /// <summary>How the gather eases in.</summary>
        internal enum GrowCurve { In, Out, Linear }

        /// <summary>
        /// Static and read every frame, so retuning them changes fields already showing.
        /// </summary>
        internal static float ExpandSeconds = 0.95f, FadeSeconds = 0.3f;
        internal static float Alpha = 1f;
        internal static bool UseGrav = false;
        internal static GrowCurve Curve = GrowCurve.In;
        internal static float Boost = 1f;
        internal static string SourceName => UseGrav ? "grav" : "sun";

        private const string TintProperty = "_TintColor";
        /// <summary>
        /// Limits the missing-visual reason to one log line.
        /// </summary>
        private static bool noneLogged;

        private Transform follow;
        private float scale, startTime;
        /// <summary>
        /// Negative means no fade has started.
        /// </summary>
        private float fadeStart = -1f;
        private float autoEndAt = float.PositiveInfinity;
        private bool hasTint;
        private Color baseTint;
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock block;

        internal static BraceFieldVisual Begin(CharacterBody body, float radius,
            float showSeconds = float.PositiveInfinity)
        {
            Mesh mesh = UseGrav ? PhainonEffects.braceFieldGravMesh : PhainonEffects.braceFieldSunMesh;
            Material material = UseGrav ? PhainonEffects.braceFieldGravMaterial : PhainonEffects.braceFieldSunMaterial;
            // Largest half-extent of the mesh bounds; extents of 0.5 with a radius of 8 give a
            // scale of 16.
            float meshRadius = mesh ? Mathf.Max(mesh.bounds.extents.x, mesh.bounds.extents.y, mesh.bounds.extents.z) : 0f;
            if (!body || !mesh || !material || meshRadius <= 0f || radius <= 0f)
            {
                if (!noneLogged)
                {
                    noneLogged = true;
                    // Reports only the first reason that applies; a missing mesh or material is
                    // blamed on the effects being off or the source not loading.
                    string why = !body ? "no body" : radius <= 0f ? "field radius 0" :
                        !PhainonEffects.Enabled ? "Use Recoloured Effects off" : "the " + SourceName + " source did not load";
                    Log.Info("Brace: no field visual (" + why + ")");
                }
                return null;
            }
            GameObject shell = new GameObject("PhainonBraceField");
            shell.transform.SetPositionAndRotation(body.transform.position, Quaternion.identity);
            // Zero size until the first Apply, so nothing shows before the gather begins.
            shell.transform.localScale = Vector3.zero;
            shell.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer meshRenderer = shell.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            BraceFieldVisual component = shell.AddComponent<BraceFieldVisual>();
            component.follow = body.transform;
            component.scale = radius / meshRadius;
            component.startTime = Time.time;
            // The default infinite show time keeps autoEndAt infinite, so the field waits for End.
            component.autoEndAt = Time.time + showSeconds;
            component.meshRenderer = meshRenderer;
            component.hasTint = material.HasProperty(TintProperty);
            component.baseTint = component.hasTint ? material.GetColor(TintProperty) : UnityEngine.Color.white;
            component.block = new MaterialPropertyBlock();
            // Starts at zero size with full tint.
            component.Apply(0f, 1f);
            Log.Info($"Brace: field visual up ({material.name}, radius {radius:0.#} m)");
            return component;
        }
        internal void End()
        {
            // Only the first call counts; later calls do not restart the fade.
            if (fadeStart < 0f)
            {
                fadeStart = Time.time;
            }
        }
        void LateUpdate()
        {
            if (!follow)
            {
                // With the body gone the field is removed at once, without a fade.
                Destroy(gameObject);
                return;
            }
            float now = Time.time;
            if (now >= autoEndAt)
            {
                End();
            }
            transform.position = follow.position;
            float grow = 1f;
            if (ExpandSeconds > 0f)
            {
                float k = Mathf.Clamp01((now - startTime) / ExpandSeconds);
                switch (Curve)
                {
                    // Out is cubic: k = 0.5 gives 0.875, while the default In gives 0.25.
                    case GrowCurve.Out: { float u = 1f - k; grow = 1f - (u * u * u); break; }
                    case GrowCurve.Linear: grow = k; break;
                    default: grow = k * k; break;
                }
            }
            float fade = 1f;
            if (fadeStart >= 0f)
            {
                // A fade time of zero or less destroys the field on the first frame after End.
                fade = FadeSeconds > 0f ? 1f - Mathf.Clamp01((now - fadeStart) / FadeSeconds) : 0f;
                if (fade <= 0f)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            Apply(grow, fade);
        }
        private void Apply(float grow, float fade)
        {
            // Without a tint property the fade can only shrink the mesh.
            transform.localScale = Vector3.one * (scale * grow * (hasTint ? 1f : fade));
            if (!hasTint || !meshRenderer)
            {
                return;
            }
            // Boost scales the colour's brightness, while alpha comes from the base alpha times
            // Alpha times the fade.
            float boost = Mathf.Max(0f, Boost);
            Color c = baseTint;
            c.r *= boost;
            c.g *= boost;
            c.b *= boost;
            c.a = baseTint.a * Mathf.Clamp01(Alpha) * fade;
            block.SetColor(TintProperty, c);
            meshRenderer.SetPropertyBlock(block);
        }
    }
}
