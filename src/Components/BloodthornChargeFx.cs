/*
 * Builds and animates a short-lived charge effect at one point. Start reads origin, rotation and
 * size from the spawning EffectComponent's data, falling back to the transform, then builds a
 * camera-facing core quad, a point light and a set of line-renderer arcs, each inside Section so
 * one failing part leaves the others. Update advances a scaled age and calls Animate, which drives
 * the core's flare and growth, the light's rise and release, and the arcs' crawl, jitter and fade,
 * all from that one age. Camera.onPreCull turns the core toward each camera before it renders, and
 * a watchdog destroys the object if it outlives its life.
 */
using System;
using System.Collections.Generic;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace PhainonMod.Components
{
    /// The Bloodthorn's gathered charge, in its three parts: a flat core at the hand that turns to face each
    /// camera (<see cref="BuildCore"/>), the light that swells and fades with it (<see cref="AddLight"/>), and
    /// the forked arcs thrown out around it (<see cref="BuildArcs"/>).
    internal sealed class BloodthornChargeFx : MonoBehaviour
    {
        /// <summary>
        /// Effect time in seconds, advanced by the time scale each frame; every envelope in Animate
        /// is a function of it, and it starts at 0.
        /// </summary>
        float age;
        Vector3 origin;
        /// <summary>
        /// Replaced in Start by EffectData.scale when that is positive; multiplied by ChargeScale
        /// to size the light range and arc lengths.
        /// </summary>
        float radius = 6f;
        Quaternion facing = Quaternion.identity;
        Light glow;
        MeshRenderer coreRenderer;
        Vector2 coreSize;
        /// <summary>
        /// Starting fraction of full core size, ChargeCoreFrom over ChargeCoreTo (ChargeScale
        /// cancels out); from 0.5 to 2 gives 0.25, so the core grows from a quarter to full size.
        /// </summary>
        float coreGrowFrom = 1f;
        /// <summary>
        /// Fixed spin about the view axis in degrees, so each charge's core sits at its own angle
        /// without turning.
        /// </summary>
        float coreRoll;
        MaterialPropertyBlock block;
        System.Random random;
        /// <summary>
        /// Set once Start has tried every part; Update and Face do nothing before then.
        /// </summary>
        bool built;

        /// <summary>
        /// Seconds past Life after which Update destroys the object itself, even if no
        /// DestroyOnTimer removed it.
        /// </summary>
        const float Watchdog = 3f;
        static readonly int TintId = Shader.PropertyToID("_TintColor");
        /// <summary>
        /// Static, so each part's failure is logged once in total, however many charges spawn.
        /// </summary>
        static readonly HashSet<string> sectionWarned = new HashSet<string>();
        // Read live, so a retune of the charge's life applies without a reload.
        static float Life => BloodthornFx.ChargeLife;

        float Rand() => (float)random.NextDouble();
        float Range(float min, float max) => Mathf.Lerp(min, max, Rand());
        /// <summary>
        /// Quadratic ease-out: 0 gives 0, 0.5 gives 0.75, 1 gives 1.
        /// </summary>
        static float EaseOut(float x) => 1f - (1f - x) * (1f - x);

        void Start()
        {
            EffectComponent component = GetComponent<EffectComponent>();
            EffectData data = component ? component.effectData : null;
            radius = data != null && data.scale > 0f ? data.scale : 6f;
            origin = data != null ? data.origin : transform.position;
            facing = data != null ? data.rotation : transform.rotation;
            block = new MaterialPropertyBlock();
            // Mixing the instance ID with the frame gives charges spawned on the same frame
            // different core rolls and arc directions.
            random = new System.Random(GetInstanceID() * 31 + Time.frameCount);
            float r = radius * BloodthornFx.ChargeScale;
            Section("core", BuildCore);
            Section("light", () =>
            {
                glow = AddLight(BloodthornFx.ChargeLightColor, BloodthornFx.ChargeLightRange * r);
            });
            Section("arcs", () =>
            {
                BuildArcs(r);
            });
            // Set even if a section threw, so whatever parts were built still animate.
            built = true;

            DestroyOnTimer removal = GetComponent<DestroyOnTimer>();
            if (removal)
            {
                // Life runs in scaled time, so the real length is Life divided by the time scale,
                // floored at 0.05 against a zero divisor, plus a quarter second of slack; a life
                // of 0.6 at scale 1 gives 0.85 s.
                removal.duration = Life / Mathf.Max(0.05f, BloodthornFx.DevTimeScale) + 0.25f;
            }
            // Runs the age-0 frame now, so arcs have positions and colours before they are first
            // drawn.
            Animate();
        }
        void OnEnable()
        {
            Camera.onPreCull += Face;
        }
        void OnDisable()
        {
            // Unsubscribing here keeps the static camera event from calling into a disabled or
            // destroyed effect.
            Camera.onPreCull -= Face;
        }
        /// One buildable part, walled off: a part that throws is skipped and warned about once, leaving the
        /// rest of the effect and its own despawn standing.
        void Section(string what, Action build)
        {
            try
            {
                build();
            }
            catch (Exception failure)
            {
                // HashSet.Add returns false for a name already present, which limits the warning
                // to once per part.
                if (sectionWarned.Add(what))
                {
                    Log.Warning($"BloodthornChargeFx: building its {what} threw {failure.GetType().Name}: {failure.Message}; that part is skipped (logged once)");
                }
            }
        }
        /// <summary>
        /// Builds the core quad hidden; AnimateCore shows, places, scales and tints it each frame,
        /// and Face turns it.
        /// </summary>
        void BuildCore()
        {
            if (BloodthornFx.core == null || BloodthornFx.core.material == null)
            {
                // Leaves coreRenderer null, so AnimateCore and Face skip the core.
                return;
            }
            GameObject plane = new GameObject("Core");
            plane.transform.SetParent(transform, false);
            plane.AddComponent<MeshFilter>().sharedMesh = BloodthornFx.CentredQuad;
            MeshRenderer meshRenderer = plane.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = BloodthornFx.core.material;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            meshRenderer.enabled = false;
            float coreLength = BloodthornFx.ChargeCoreTo * BloodthornFx.ChargeScale;
            // Height is the full core length and width follows the texture's aspect.
            coreSize = new Vector2(coreLength * BloodthornFx.core.aspect, coreLength);
            // A zero length would divide by zero, so the grow start falls back to full size.
            coreGrowFrom = coreLength > 0f ? BloodthornFx.ChargeCoreFrom * BloodthornFx.ChargeScale / coreLength : 1f;
            coreRoll = Rand() * 360f;
            coreRenderer = meshRenderer;
        }
        Light AddLight(Color color, float range)
        {
            GameObject lightObject = new GameObject("Light");
            lightObject.transform.SetParent(transform, false);
            lightObject.transform.position = origin;
            Light light = lightObject.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = Mathf.Max(0.1f, range);
            // Starts dark; Animate sets the intensity every frame.
            light.intensity = 0f;
            light.shadows = LightShadows.None;
            return light;
        }
        /// <summary>
        /// Creates the arcs hidden with fixed random directions and lengths; Animate shows, bends
        /// and fades them.
        /// </summary>
        void BuildArcs(float r)
        {
            Material material = BloodthornFx.arcMaterial;
            if (!material)
            {
                return;
            }
            int count = Mathf.Max(0, BloodthornFx.ArcCount);
            // Kept between 2 and 40 segments, so each line has 3 to 41 points.
            int segments = Mathf.Clamp(BloodthornFx.ArcSegments, 2, 40);
            MaterialPropertyBlock tint = new MaterialPropertyBlock();
            Color colour = BloodthornFx.ArcTint * BloodthornFx.ChargeIntensity;
            // Alpha is forced to 1 here because each arc's fade comes from its start and end
            // colours in Animate.
            colour.a = 1f;
            tint.SetColor(TintId, colour);
            // Width tapers from full at the root to a quarter at the tip.
            AnimationCurve tip = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.25f));
            for (int index = 0; index < count; index++)
            {
                // Even arcs are yawed to +90 degrees and odd ones to -90 relative to the facing,
                // each spread by up to 55 degrees, so the arcs fan out on both sides.
                float angle = (index % 2 == 0 ? 90f : -90f) + Range(-55f, 55f);
                float tilt = Range(-BloodthornFx.ArcTilt, BloodthornFx.ArcTilt);
                Vector3 dir = facing * Quaternion.Euler(tilt, angle, 0f) * Vector3.forward;
                Vector3 side = Vector3.Cross(dir, Vector3.up);
                // A direction close to straight up or down makes the cross product near zero, so
                // the facing's right is used instead.
                if (side.sqrMagnitude < 0.0001f)
                {
                    side = facing * Vector3.right;
                }
                side.Normalize();
                GameObject arcObject = new GameObject("Arc" + index);
                arcObject.transform.SetParent(transform, false);
                LineRenderer line = arcObject.AddComponent<LineRenderer>();
                line.sharedMaterial = material;
                line.useWorldSpace = true;
                line.alignment = LineAlignment.View;
                line.textureMode = LineTextureMode.Stretch;
                line.numCapVertices = 0;
                line.numCornerVertices = 0;
                line.shadowCastingMode = ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.lightProbeUsage = LightProbeUsage.Off;
                line.reflectionProbeUsage = ReflectionProbeUsage.Off;
                line.positionCount = segments + 1;
                line.widthMultiplier = BloodthornFx.ArcWidth * BloodthornFx.ChargeScale;
                line.widthCurve = tip;
                line.SetPropertyBlock(tint);
                line.enabled = false;
                // Up completes a frame with direction and side; lengths vary by up to 25 percent;
                // nextRoll staggers each arc's first reroll; bends start at zero, so arcs are
                // straight until rerolled.
                arcs.Add(new Arc
                {
                    line = line,
                    direction = dir,
                    side = side,
                    up = Vector3.Cross(side, dir).normalized,
                    length = BloodthornFx.ArcLength * r * Range(0.75f, 1.25f),
                    bends = new Vector2[segments + 1],
                    nextRoll = Range(0f, BloodthornFx.ArcReroll)
                });
            }
        }
        void Update()
        {
            if (!built)
            {
                return;
            }
            age += Time.deltaTime * BloodthornFx.DevTimeScale;
            if (age > Life + Watchdog)
            {
                Destroy(gameObject);
                return;
            }
            Animate();
        }

        readonly List<Arc> arcs = new List<Arc>();
        void Animate()
        {
            float t = age;
            float life = Life;
            AnimateCore(t, life);
            if (glow)
            {
                // Attack reaches full at half the life and sustain falls from 1 at 70 percent of
                // the life to 0 at its end; with a life of 1, t = 0.25 gives attack 0.5 and t =
                // 0.85 gives sustain 0.5.
                float attack = Mathf.Clamp01(t / (life * 0.5f));
                float sustain = 1f - Mathf.Clamp01((t - life * 0.7f) / (life * 0.3f));
                glow.intensity = BloodthornFx.ChargeLightIntensity * BloodthornFx.ChargeIntensity * attack * sustain;
            }
            if (arcs.Count == 0)
            {
                return;
            }
            bool live = t >= 0f && t <= life;
            // Arcs extend to full length over the ArcCrawl fraction of the life, eased out.
            float crawl = EaseOut(Mathf.Clamp01(t / Mathf.Max(0.01f, life * BloodthornFx.ArcCrawl)));
            float sustain2 = 1f - Mathf.Clamp01((t - life * 0.7f) / (life * 0.3f));
            foreach (Arc arc in arcs)
            {
                // Outside the life, or once the release reaches zero, the arc is hidden and left
                // untouched.
                arc.line.enabled = live && sustain2 > 0f;
                if (arc.line.enabled)
                {
                    int last = arc.bends.Length - 1;
                    // Every ArcReroll seconds of effect time an arc gets a new brightness and a
                    // new set of bends.
                    if (t >= arc.nextRoll)
                    {
                        arc.nextRoll = t + BloodthornFx.ArcReroll;
                        arc.alpha = Range(0.55f, 1f);
                        for (int index = 1; index <= last; index++)
                        {
                            // Sine envelope from 0 at the root to 1 at the tip; point 0 is never
                            // bent, so the root stays on the origin. With last = 4, point 2 gets
                            // sin(π/4) ≈ 0.71.
                            float envelope = Mathf.Sin(Mathf.PI * 0.5f * index / last);
                            arc.bends[index] = Random.insideUnitCircle * (BloodthornFx.ArcJitter * envelope);
                        }
                    }
                    float reach = arc.length * crawl;
                    for (int index = 0; index <= last; index++)
                    {
                        // Bends are fractions of the current reach, so the jitter grows with the
                        // arc as it crawls out.
                        Vector2 bend = arc.bends[index] * reach;
                        arc.line.SetPosition(index, origin + arc.direction * (reach * index / last) + arc.side * bend.x + arc.up * bend.y);
                    }
                    Color tint = new Color(1f, 1f, 1f, arc.alpha * sustain2);
                    arc.line.startColor = tint;
                    // The tip is drawn at 60 percent of the root's alpha.
                    arc.line.endColor = new Color(1f, 1f, 1f, tint.a * 0.6f);
                }
            }
        }
        void AnimateCore(float t, float life)
        {
            if (!coreRenderer)
            {
                return;
            }
            if (t < 0f || t > life)
            {
                coreRenderer.enabled = false;
                return;
            }
            // Flares to full within the first 0.04 s.
            float flare = Mathf.Clamp01(t / 0.04f);
            float shrinking = life * 0.75f;
            if (t > shrinking)
            {
                float o = Mathf.InverseLerp(shrinking, life, t);
                // Smoothstep down over the last quarter of the life; halfway through that quarter,
                // o = 0.5 leaves half the flare.
                flare *= 1f - o * o * (3f - 2f * o);
            }
            // Flickers by up to 15 percent per frame.
            flare *= 1f - 0.15f * Rand();
            if (flare <= 0.002f)
            {
                coreRenderer.enabled = false;
                return;
            }
            // Grows from coreGrowFrom to full size over 90 percent of the life, eased out.
            float grow = Mathf.Lerp(coreGrowFrom, 1f, EaseOut(Mathf.Clamp01(t / (life * 0.9f))));
            coreRenderer.enabled = true;
            Transform coreTransform = coreRenderer.transform;
            coreTransform.position = origin;
            // Scale is floored above zero so the quad never collapses to a zero scale.
            coreTransform.localScale = new Vector3(Mathf.Max(0.0001f, coreSize.x * grow), Mathf.Max(0.0001f, coreSize.y * grow), 1f);
            Color colour = BloodthornFx.ChargeCoreTint;
            float intensity = flare * BloodthornFx.ChargeIntensity;
            block.Clear();
            // Colour is scaled by flare times intensity, alpha only by flare.
            block.SetColor(TintId, new Color(colour.r * intensity, colour.g * intensity, colour.b * intensity, colour.a * flare));
            coreRenderer.SetPropertyBlock(block);
        }
        void Face(Camera cam)
        {
            // The this check covers a static event call reaching a destroyed component.
            if (!cam || !built || !this || !coreRenderer || !coreRenderer.enabled)
            {
                return;
            }
            Transform eye = cam.transform;
            Vector3 away = coreRenderer.transform.position - eye.position;
            // With the camera on the core, its own forward is used, since LookRotation cannot take
            // a zero vector.
            Quaternion direction = Quaternion.LookRotation(away.sqrMagnitude < 0.000001f ? eye.forward : away, eye.up);
            coreRenderer.transform.rotation = direction * Quaternion.Euler(0f, 0f, coreRoll);
        }
        /// <summary>
        /// A class rather than a struct, so the reroll state written inside Animate's foreach
        /// persists.
        /// </summary>
        sealed class Arc
        {
            public LineRenderer line;
            public Vector3 direction, side, up;
            public float length;
            public Vector2[] bends;
            public float nextRoll;
            public float alpha = 1f;
        }
    }
}
