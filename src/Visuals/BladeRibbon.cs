/*
 * Draws a fading ribbon behind a sword. Each LateUpdate it samples the grip and tip in the
 * ribbon's local space, drops samples older than Lifetime and rebuilds a dynamic mesh from what is
 * left. Spawn attaches the ribbon to the model with its own renderer, resolving grip and tip
 * through any ParentConstraint to the source that is actually shown. Stop ends sampling, and the
 * object destroys itself once its newest sample has aged out, or at once if grip or tip is gone.
 * SetFrozen halts both the clock and sampling, so the trail holds still.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

namespace PhainonMod.Visuals
{
    // Emission stops and the geometry times out rather than cutting off: the last stroke fades
    // instead of snapping out of existence.
    internal sealed class BladeRibbon : MonoBehaviour
    {
        /// <summary>
        /// Counts enabled ribbons across all instances: OnEnable raises it and OnDisable lowers it.
        /// </summary>
        internal static int Live { get; private set; }

        /// <summary>
        /// Grip is in ribbon-local space, direction is a unit vector toward the tip, time is the
        /// ribbon clock, and strength runs from 0 to 1 based on tip speed.
        /// </summary>
        private struct Sample
        {
            internal Vector3 grip, direction;
            internal float length, time, strength;
        }

        /// <summary>
        /// These buffers are cleared and refilled on every Rebuild rather than reallocated.
        /// </summary>
        private readonly List<Sample> samples = new List<Sample>();
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Color> colors = new List<Color>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> triangles = new List<int>();
        private Transform grip, tip;
        private Mesh mesh;
        private bool doubleSided, emitting = true, frozen;
        /// <summary>
        /// Ribbon-local time that advances only while not frozen; sample times and ages are
        /// measured against it.
        /// </summary>
        private float clock;

        /// <summary>
        /// Adds one interpolated section for every 4 degrees of turn between neighbouring samples,
        /// capped at MaxSteps sections.
        /// </summary>
        private const float StepDegrees = 4f;
        private const int MaxSteps = 16;

        /// <summary>
        /// These static tuning values are shared by every ribbon.
        /// </summary>
        internal static float Lifetime = 0.1f, Lead = 0.15f, Trail = 0.15f, InnerFraction = 0.3f,
            InnerAlpha = 0.35f, SpeedLow = 6f, SpeedHigh = 20f, FadePower = 1.5f, VMargin = 0f;
        internal const string GripEntry = "SwordBase", TipEntry = "SwordTip";
        internal static bool FlipU = false;
        internal static float UStart = 0.5f;

        internal static BladeRibbon Spawn(Transform model, Transform gripEntry, Transform tipEntry,
            Material material)
        {
            Transform gripSource = ShownSource(gripEntry), tipSource = ShownSource(tipEntry);
            // ShownSource accepts null, so the check comes after it; any missing input returns
            // null, and the caller must handle that.
            if (!model || !gripSource || !tipSource || !material) return null;
            GameObject ribbonObject = new GameObject("PhainonBladeRibbon") { layer = model.gameObject.layer };
            // Because samples are stored local to this child, the trail moves with the model
            // rather than staying in world space.
            ribbonObject.transform.SetParent(model, false);
            MeshRenderer renderer = ribbonObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            BladeRibbon ribbon = ribbonObject.AddComponent<BladeRibbon>();
            ribbon.grip = gripSource;
            ribbon.tip = tipSource;
            // Capability, not palette identity. A material without _Cull gets explicit back faces.
            ribbon.doubleSided = !material.HasProperty("_Cull");
            ribbon.mesh = new Mesh { name = "PhainonBladeRibbon" };
            // Marks the mesh for frequent updates, since Rebuild rewrites it every frame.
            ribbon.mesh.MarkDynamic();
            ribbonObject.AddComponent<MeshFilter>().sharedMesh = ribbon.mesh;
            return ribbon;
        }

        internal static void ShownBlade(ChildLocator locator, out Transform grip, out Transform tip)
        {
            grip = ShownSource(locator ? locator.FindChild(GripEntry) : null);
            tip = ShownSource(locator ? locator.FindChild(TipEntry) : null);
        }
        /// <summary>
        /// Returns the active constraint source with the highest positive weight, and the first one
        /// on ties. With weights 1 (inactive) and 0.5 (active), the 0.5 source wins. When no source
        /// qualifies, the entry itself is returned.
        /// </summary>
        private static Transform ShownSource(Transform entry)
        {
            ParentConstraint constraint = entry ? entry.GetComponent<ParentConstraint>() : null;
            if (!constraint) return entry;
            Transform shown = null;
            float strongest = 0F;
            for (int sourceIndex = 0; sourceIndex < constraint.sourceCount; sourceIndex++)
            {
                ConstraintSource source = constraint.GetSource(sourceIndex);
                if (source.sourceTransform && source.sourceTransform.gameObject.activeInHierarchy &&
                    source.weight > strongest)
                {
                    shown = source.sourceTransform; strongest = source.weight;
                }
            }
            return shown ? shown : entry;
        }
        internal void Stop()
        {
            emitting = false;
        }
        internal void SetFrozen(bool value)
        {
            frozen = value;
        }
        private void OnEnable() => Live++;
        private void OnDisable() => Live--;
        private void OnDestroy()
        {
            if (mesh) Destroy(mesh);
        }
        private void LateUpdate()
        {
            // If the grip or tip is destroyed, the ribbon removes itself.
            if (!grip || !tip) { Destroy(gameObject); return; }

            if (!frozen)
                clock += Time.deltaTime;
            if (emitting && !frozen) AddSample();
            // Trim only behind two kept samples, so a frozen clock never drops the bridge to the tip.
            while (samples.Count > 1 && clock - samples[1].time > Lifetime) samples.RemoveAt(0);
            // After Stop, the ribbon lives until its newest sample is older than Lifetime, which
            // is 0.1 s by default, so the stroke fades out.
            if (!emitting && (samples.Count == 0 || clock - samples[samples.Count - 1].time > Lifetime))
            {
                Destroy(gameObject);
                return;
            }
            Rebuild();
        }

        private void AddSample()
        {
            Vector3 gripPoint = transform.InverseTransformPoint(grip.position);
            Vector3 tipPoint = transform.InverseTransformPoint(tip.position);
            Vector3 toTip = tipPoint - gripPoint;
            float length = toTip.magnitude;
            // A blade of near-zero length is skipped, which avoids dividing by zero when direction
            // is normalised.
            if (length < 0.0001f) return;
            // Tip speed normalized to 1 across a range where the stroke stays comfortable to see.
            float speed = 0f;
            // The first sample has strength 0, because there is no earlier tip to measure speed
            // against. For a tip speed of 13: InverseLerp(6, 20) gives 0.5, and SmoothStep gives
            // 0.5.
            if (samples.Count > 0 && Time.deltaTime > 0f)
            {
                Sample last = samples[samples.Count - 1];
                // The previous tip is rebuilt from the stored grip, direction and length.
                Vector3 previousTip = last.grip + last.direction * last.length;
                float tipSpeed = (tipPoint - previousTip).magnitude / Time.deltaTime;
                speed = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(SpeedLow, SpeedHigh, tipSpeed));
            }
            samples.Add(new Sample
            {
                grip = gripPoint,
                direction = toTip / length,
                length = length,
                time = clock,
                strength = speed
            });
        }

        private void Rebuild()
        {
            vertices.Clear();
            colors.Clear();
            uvs.Clear();
            triangles.Clear();
            int sampleCount = samples.Count;
            if (sampleCount >= 2)
            {
                for (int s = 0; s < sampleCount - 1; s++)
                {
                    Sample a = samples[s], b = samples[s + 1];
                    // Neighbours are clamped at the ends, so the first segment reuses a as its
                    // prior point and the last reuses b as its next point.
                    Vector3 before = samples[Mathf.Max(s - 1, 0)].grip;
                    Vector3 after = samples[Mathf.Min(s + 2, sampleCount - 1)].grip;
                    // A 10° turn gives ceil(2.5) = 3 steps. A 0° turn is raised to 1 step, and 90°
                    // (23 steps) is capped at 16.
                    int steps = Mathf.Clamp(
                        Mathf.CeilToInt(Vector3.Angle(a.direction, b.direction) / StepDegrees), 1, MaxSteps);
                    for (int step = 0; step < steps; step++)
                    {
                        // t stops short of 1, because b is emitted by the next segment or by the
                        // newest-sample AddPoint after the loop.
                        float t = (float)step / steps;
                        AddPoint(CatmullRom(before, a.grip, b.grip, after, t),
                            Vector3.Slerp(a.direction, b.direction, t),
                            Mathf.Lerp(a.length, b.length, t),
                            Mathf.Lerp(a.time, b.time, t),
                            Mathf.Lerp(a.strength, b.strength, t));
                    }
                }
                Sample newest = samples[sampleCount - 1];
                AddPoint(newest.grip, newest.direction, newest.length, newest.time, newest.strength);
                // Each point adds an inner and an outer vertex, so v and v+1 belong to one point
                // and v+2 and v+3 to the next; every pair of points forms a quad of two triangles.
                for (int v = 0; v + 3 < vertices.Count; v += 2)
                {
                    triangles.Add(v);
                    triangles.Add(v + 1);
                    triangles.Add(v + 2);
                    triangles.Add(v + 1);
                    triangles.Add(v + 3);
                    triangles.Add(v + 2);
                    // The same quad is repeated with reversed winding so that its back face also
                    // renders.
                    if (doubleSided)
                    {
                        triangles.Add(v);
                        triangles.Add(v + 2);
                        triangles.Add(v + 1);
                        triangles.Add(v + 1);
                        triangles.Add(v + 2);
                        triangles.Add(v + 3);
                    }
                }
            }
            // With fewer than two samples, the lists stay empty and the mesh is cleared to
            // nothing.
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetColors(colors);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
        }

        private void AddPoint(Vector3 gripPoint, Vector3 direction, float length, float time, float strength)
        {
            // Age runs from 0 for a new point to 1 at Lifetime. With strength 1 and age 0.5, alpha
            // = 0.5^1.5 ≈ 0.354.
            float age = Mathf.Clamp01((clock - time) / Lifetime);
            float alpha = strength * Mathf.Pow(1f - age, FadePower);
            // u is time along the trail, v is section across the blade.
            float u = Mathf.Lerp(UStart, 1f, age);
            u = FlipU ? 1f - u : u;
            // The inner edge sits at InnerFraction (0.3) of the blade length from the grip and is
            // dimmed by InnerAlpha, so the ribbon spans the outer 70% of the blade.
            vertices.Add(gripPoint + direction * (length * InnerFraction));
            colors.Add(new Color(1f, 1f, 1f, alpha * InnerAlpha));
            uvs.Add(new Vector2(u, VMargin));
            vertices.Add(gripPoint + direction * length);
            colors.Add(new Color(1f, 1f, 1f, alpha));
            uvs.Add(new Vector2(u, 1f - VMargin));
        }

        /// <summary>
        /// This uniform Catmull-Rom curve returns p1 at t = 0 and p2 at t = 1, taking its tangents
        /// from p0 to p2 and from p1 to p3.
        /// </summary>
        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
