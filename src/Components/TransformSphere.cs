using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// The sphere that closes around Phainon while he turns into Khaslana: it forms around his core,
    /// swells once when the reveal starts, and either bursts outward (dispel) or shrinks away (abort).
    /// It follows the body while it lives and is drawn with the recoloured sun shell.
    /// </summary>
    public class TransformSphere : MonoBehaviour
    {
        /// <summary>Sphere radius in multiples of the body's radius.</summary>
        internal static float RadiusFactor = 2.5f;
        internal static float PulseScale = 1.15f, PulseSeconds = 0.25f;
        internal static float DispelScale = 1.6f, DispelSeconds = 0.35f;
        internal static float AbortSeconds = 0.15f;

        private const string TintProperty = "_TintColor";
        private static bool noneLogged;

        private enum Stage { Forming, Held, Dispelling, Aborting }

        private CharacterBody body;
        private float fullScale;
        private Stage stage;
        private float stageStart, formSeconds;
        private float pulseStart = float.NegativeInfinity;
        private float endScale;
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock block;
        private bool hasTint;
        private Color baseTint;

        /// <summary>Where the sphere sits on the body: its core.</summary>
        internal static Vector3 CenterOf(CharacterBody body)
        {
            return body ? body.corePosition : Vector3.zero;
        }

        /// <summary>
        /// A sphere at the body's core, at zero size until <see cref="Form"/>; null without a body or
        /// without the sun shell (Use Recoloured Effects off or its source missing).
        /// </summary>
        internal static TransformSphere Spawn(CharacterBody body)
        {
            Mesh mesh = PhainonEffects.braceFieldSunMesh;
            Material material = PhainonEffects.braceFieldSunMaterial;
            float meshRadius = mesh ? Mathf.Max(mesh.bounds.extents.x, mesh.bounds.extents.y, mesh.bounds.extents.z) : 0f;
            if (!body || !mesh || !material || meshRadius <= 0f)
            {
                if (!noneLogged)
                {
                    noneLogged = true;
                    Log.Info("Transform: no sphere (" + (!body ? "no body" : !PhainonEffects.Enabled ? "Use Recoloured Effects off" : "the sun shell did not load") + ")");
                }
                return null;
            }
            GameObject shell = new GameObject("PhainonTransformSphere");
            shell.transform.SetPositionAndRotation(CenterOf(body), Quaternion.identity);
            shell.transform.localScale = Vector3.zero;
            shell.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = shell.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            TransformSphere sphere = shell.AddComponent<TransformSphere>();
            sphere.body = body;
            sphere.fullScale = body.radius * RadiusFactor / meshRadius;
            sphere.meshRenderer = renderer;
            sphere.hasTint = material.HasProperty(TintProperty);
            sphere.baseTint = sphere.hasTint ? material.GetColor(TintProperty) : Color.white;
            sphere.block = new MaterialPropertyBlock();
            sphere.stage = Stage.Forming;
            sphere.stageStart = Time.time;
            sphere.formSeconds = 0f;
            return sphere;
        }

        /// <summary>Grows from nothing to full size over the duration, easing out.</summary>
        internal void Form(float duration)
        {
            stage = Stage.Forming;
            stageStart = Time.time;
            formSeconds = Mathf.Max(0f, duration);
        }

        /// <summary>One swell and back, on top of the current size.</summary>
        internal void Pulse()
        {
            pulseStart = Time.time;
        }

        /// <summary>Bursts outward while fading, then removes itself.</summary>
        internal void Dispel()
        {
            if (stage == Stage.Dispelling || stage == Stage.Aborting) return;
            endScale = CurrentScale();
            stage = Stage.Dispelling;
            stageStart = Time.time;
        }

        /// <summary>Shrinks away from its current size, then removes itself.</summary>
        internal void Abort()
        {
            if (stage == Stage.Dispelling || stage == Stage.Aborting) return;
            endScale = CurrentScale();
            stage = Stage.Aborting;
            stageStart = Time.time;
        }

        private float CurrentScale()
        {
            float t = Time.time - stageStart;
            float scale;
            switch (stage)
            {
                case Stage.Forming:
                    {
                        // Ease out: fast at first, settling into full size.
                        float f = formSeconds > 0f ? Mathf.Clamp01(t / formSeconds) : 1f;
                        scale = fullScale * (1f - (1f - f) * (1f - f));
                        if (f >= 1f) stage = Stage.Held;
                        break;
                    }
                case Stage.Dispelling:
                    scale = Mathf.Lerp(endScale, endScale * DispelScale, DispelSeconds > 0f ? Mathf.Clamp01(t / DispelSeconds) : 1f);
                    break;
                case Stage.Aborting:
                    scale = Mathf.Lerp(endScale, 0f, AbortSeconds > 0f ? Mathf.Clamp01(t / AbortSeconds) : 1f);
                    break;
                default:
                    scale = fullScale;
                    break;
            }
            float p = Time.time - pulseStart;
            if (PulseSeconds > 0f && p >= 0f && p < PulseSeconds && stage != Stage.Aborting)
                scale *= 1f + (PulseScale - 1f) * Mathf.Sin(Mathf.PI * p / PulseSeconds);
            return scale;
        }

        private void LateUpdate()
        {
            // A body that died or despawned under the sphere takes it with it.
            if (!body && stage != Stage.Aborting && stage != Stage.Dispelling) Abort();
            if (body) transform.position = CenterOf(body);
            transform.localScale = Vector3.one * CurrentScale();
            float t = Time.time - stageStart;
            if (stage == Stage.Dispelling)
            {
                float f = DispelSeconds > 0f ? Mathf.Clamp01(t / DispelSeconds) : 1f;
                SetAlpha(1f - f);
                if (f >= 1f) Destroy(gameObject);
            }
            else if (stage == Stage.Aborting && (AbortSeconds <= 0f || t >= AbortSeconds))
            {
                Destroy(gameObject);
            }
        }

        private void SetAlpha(float alpha)
        {
            if (!hasTint || !meshRenderer) return;
            meshRenderer.GetPropertyBlock(block);
            block.SetColor(TintProperty, new Color(baseTint.r, baseTint.g, baseTint.b, baseTint.a * alpha));
            meshRenderer.SetPropertyBlock(block);
        }
    }
}
