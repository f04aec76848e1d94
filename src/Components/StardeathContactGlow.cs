using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Glow, flames, embers and lights where the meteor's rock touches the world. While the meteor is
    /// live, a fixed set of directions around the rock (capped at MaxUp above the horizon) is ray-cast
    /// against the world layer in a band around the rock's current radius; each hit becomes a contact
    /// point that emits particles, and a small pool of point lights is spread over the contacts.
    /// </summary>
    public class StardeathContactGlow : MonoBehaviour
    {
        internal const string GlowChild = "ContactGlow";
        internal const string FlameChild = "ContactFlames";
        internal const string EmberChild = "ContactEmbers";
        internal const string LightChildPrefix = "ContactLight";
        internal const int LightPool = 8;
        internal const int RayCount = 1200;

        internal static bool On = true;
        internal static float RefreshInterval = 0.08f;  // 12.5 Hz
        // Half-width of the band around the rock's surface that rays search: an absolute floor and a
        // share of the current radius.
        internal static float BandMin = 10f;
        internal static float BandFactor = 0.04f;
        // Highest vertical component of a ray direction.
        internal static float MaxUp = 0.3f;
        // Glow particle size: this many times the ray spacing on the sphere, with a floor.
        internal static float GlowSpacingFactor = 1f;
        internal static float GlowMin = 12f;
        internal static float GlowLife = 0.3f;
        // Emit colours for the glow, flame and ember particles.
        internal static Color GlowColor = new Color(1f, 0.7f, 0.25f, 0.35f);
        internal static Color FlameColor = new Color(1f, 0.75f, 0.35f, 0.8f);
        internal static Color EmberColor = new Color(1f, 0.85f, 0.5f, 1f);
        // Per-contact flame chance; 0 turns flames off.
        internal static float FlameChance = 0f;
        internal static float FlameSizeFactor = 0.6f;
        internal static float FlameLife = 0.7f;
        internal static float FlameRise = 12f;
        internal static float EmberChance = 0.6f;
        internal static float EmberSize = 2.5f;
        internal static float EmberLife = 1.4f;
        internal static float EmberSpeed = 30f;
        // Contact lights: count (capped by the pool and the number of contacts), range as a share of
        // the rock radius, intensity and colour.
        internal static int Lights = 8;
        internal static float LightRangeFactor = 0.22f;
        internal static float LightIntensity = 10f;
        internal static Color LightColor = new Color(1f, 0.6f, 0.15f, 1f);

        private readonly List<Vector3> contacts = new List<Vector3>();      // contact points, this refresh
        private readonly List<Vector3> contactDirs = new List<Vector3>();   // ray directions of those hits
        private readonly List<Vector3> lightTargets = new List<Vector3>();  // light positions, this refresh

        private HangingMeteor meteor;
        private ParticleSystem glow;
        private ParticleSystem flames;
        private ParticleSystem embers;
        private Light[] lights;
        /// <summary>
        /// Shared by every instance and rebuilt whenever MaxUp differs. The NaN start never
        /// compares equal to anything.
        /// </summary>
        private static Vector3[] directions;
        private static float directionsMaxUp = float.NaN;
        private float sinceRefresh;
        private bool wasLive;
        private int refreshes;
        private int maxContacts;
        private float totalMs;

        /// <summary>
        /// Statistics from the most recent refresh of any instance, overwritten by each one.
        /// </summary>
        internal static int lastContacts;
        internal static float lastMs;

        private void Awake()
        {
            meteor = GetComponent<HangingMeteor>();
            glow = FindSystem(GlowChild);
            flames = FindSystem(FlameChild);
            embers = FindSystem(EmberChild);
            List<Light> found = new List<Light>();
            // Lights are looked up as ContactLight0..7. Missing ones are skipped, so the array can
            // be shorter than LightPool and its index need not match the child's suffix.
            for (int i = 0; i < LightPool; i++)
            {
                Transform child = transform.Find(LightChildPrefix + i);
                Light light = child ? child.GetComponent<Light>() : null;
                if (light) found.Add(light);
            }
            lights = found.ToArray();
        }

        private ParticleSystem FindSystem(string child)
        {
            Transform t = transform.Find(child);
            return t ? t.GetComponent<ParticleSystem>() : null;
        }

        private void OnEnable()
        {
            // Clears particles left from an earlier activation before playing again.
            foreach (ParticleSystem system in new[] { glow, flames, embers })
                if (system) { system.Clear(true); system.Play(true); }
            LightsOff();
            // Primed so the first live frame refreshes at once.
            sinceRefresh = RefreshInterval;
            wasLive = false;
            refreshes = 0;
            maxContacts = 0;
            totalMs = 0f;
        }

        private void LightsOff()
        {
            lightTargets.Clear();
            foreach (Light l in lights) if (l) l.enabled = false;
        }

        private void LateUpdate()
        {
            // The Unity null check also treats a destroyed meteor as absent.
            if (!On || meteor == null || !meteor.Live)
            {
                // Lights go off once the meteor stops being live.
                if (wasLive)
                {
                    wasLive = false;
                    LightsOff();
                    Log.Info($"Stardeath contact: {refreshes} refresh(es), up to {maxContacts} contact(s), " +
                        $"{(refreshes > 0 ? totalMs / refreshes : 0f):0.##} ms each");
                }
                return;
            }
            wasLive = true;

            sinceRefresh += Time.deltaTime;
            if (sinceRefresh >= RefreshInterval)
            {
                sinceRefresh = 0f;
                Refresh();
            }

            // Light targets are world positions while the lights ride on the moving root.
            // Re-applying them every frame stops the lights drifting with the rock between
            // refreshes.
            for (int i = 0; i < lights.Length && i < lightTargets.Count; i++)
                if (lights[i]) lights[i].transform.position = lightTargets[i];
        }

        /// <summary>
        /// Evenly spaced unit vectors (golden-angle spiral) whose vertical component is at most MaxUp.
        /// Rebuilt only when MaxUp changes.
        /// </summary>
        private static Vector3[] Directions()
        {
            if (directions != null && directionsMaxUp == MaxUp) return directions;
            directionsMaxUp = MaxUp;
            directions = new Vector3[RayCount];
            // For example, MaxUp 0.3 gives top = 1.3, so y spans -1 to 0.3.
            float top = 1f + Mathf.Clamp(MaxUp, -1f, 1f);   // share of the sphere's height at or below MaxUp
            // The golden angle in radians, about 2.39996 (about 137.5°).
            float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
            for (int i = 0; i < RayCount; i++)
            {
                // Heights are taken at the midpoints of equal slices. Equal height slices of a
                // sphere have equal area, so the points are spread evenly over the capped sphere.
                float y = -1f + top * (i + 0.5f) / RayCount;
                // The floor guards against a slightly negative value from rounding near the poles.
                float ring = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
                float a = golden * i;
                directions[i] = new Vector3(ring * Mathf.Cos(a), y, ring * Mathf.Sin(a));
            }
            return directions;
        }

        private void Refresh()
        {
            float started = Time.realtimeSinceStartup;
            Vector3 centre = transform.position;
            float radius = meteor.RockRadiusNow;
            // With no radius, the previous contacts and lights stay as they were, and the
            // statistics are not updated.
            if (radius <= 0f) return;
            float band = Mathf.Max(BandMin, BandFactor * radius);
            Vector3[] spray = Directions();
            contacts.Clear();
            contactDirs.Clear();
            int mask = LayerIndex.world.mask;
            foreach (Vector3 dir in spray)
            {
                // Outward from inside the band first, then inward from outside it.
                float enter;
                // The outward ray starts at the inner edge of the band and the inward ray at the
                // outer edge. Each covers the full band width of 2 × band. enter is the hit's
                // distance from the centre.
                if (Physics.Raycast(centre + dir * (radius - band), dir, out RaycastHit hit, 2f * band, mask, QueryTriggerInteraction.Ignore))
                    enter = radius - band + hit.distance;
                else if (Physics.Raycast(centre + dir * (radius + band), -dir, out hit, 2f * band, mask, QueryTriggerInteraction.Ignore))
                    enter = radius + band - hit.distance;
                else continue;
                // Hits inside the rock's radius are pushed out to its surface, so contacts never
                // sit inside the rock.
                contacts.Add(centre + dir * Mathf.Max(enter, radius));
                contactDirs.Add(dir);
            }

            // Spacing is the square root of the capped sphere's area, 2πr²(1 + MaxUp), divided by
            // the number of rays. For example, r = 100 and MaxUp 0.3 give √(81681 / 1200) ≈ 8.25.
            float spacing = Mathf.Sqrt(2f * Mathf.PI * radius * radius * (1f + Mathf.Clamp(MaxUp, -1f, 1f)) / directions.Length);
            Emit(spacing);
            PlaceLights(radius);

            lastContacts = contacts.Count;
            lastMs = (Time.realtimeSinceStartup - started) * 1000f;
            refreshes++;
            totalMs += lastMs;
            maxContacts = Mathf.Max(maxContacts, contacts.Count);
        }

        private void Emit(float spacing)
        {
            // With the spacing of 8.25 above, the floor of 12 wins.
            float size = Mathf.Max(GlowMin, GlowSpacingFactor * spacing);
            for (int i = 0; i < contacts.Count; i++)
            {
                Vector3 contact = contacts[i];
                Vector3 dir = contactDirs[i];

                if (glow) glow.Emit(new ParticleSystem.EmitParams
                {
                    position = contact + Random.insideUnitSphere * (0.25f * spacing),
                    velocity = Vector3.zero,
                    startSize = size * Random.Range(0.8f, 1.2f),
                    startLifetime = GlowLife,
                    startColor = GlowColor,
                    rotation = Random.Range(0f, 360f),
                }, 1);

                if (flames && Random.value < FlameChance)
                    flames.Emit(new ParticleSystem.EmitParams
                    {
                        position = contact + Random.insideUnitSphere * (0.4f * spacing),
                        velocity = Vector3.up * FlameRise * Random.Range(0.6f, 1.4f),
                        startSize = FlameSizeFactor * size * Random.Range(0.6f, 1.2f),
                        startLifetime = FlameLife * Random.Range(0.7f, 1.2f),
                        startColor = FlameColor,
                        rotation = Random.Range(0f, 360f),
                    }, 1);

                if (embers && Random.value < EmberChance)
                {
                    // Mostly upward, with a slight lean outward from the rock and a random spread.
                    Vector3 drift = (dir * 0.3f + Vector3.up + Random.insideUnitSphere * 0.6f).normalized;
                    embers.Emit(new ParticleSystem.EmitParams
                    {
                        position = contact + Random.insideUnitSphere * (0.4f * spacing),
                        velocity = drift * EmberSpeed * Random.Range(0.5f, 1.5f),
                        startSize = EmberSize * Random.Range(0.5f, 1.5f),
                        startLifetime = EmberLife * Random.Range(0.6f, 1.2f),
                        startColor = EmberColor,
                    }, 1);
                }
            }
        }

        /// <summary>
        /// The first light goes to the first contact; each further one goes to the contact farthest from
        /// every light already placed, so the lights spread over the contact set. Unused lights are
        /// switched off.
        /// </summary>
        private void PlaceLights(float radius)
        {
            // Limited by the Lights setting, the pool actually found, and the number of contacts.
            int count = Mathf.Min(Mathf.Clamp(Lights, 0, lights.Length), contacts.Count);
            lightTargets.Clear();
            if (count > 0) lightTargets.Add(contacts[0]);
            while (lightTargets.Count < count)
            {
                int best = -1;
                float bestAway = -1f;
                for (int i = 0; i < contacts.Count; i++)
                {
                    float near = float.MaxValue;
                    // Squared distance from this contact to the nearest light already placed.
                    foreach (Vector3 lit in lightTargets) near = Mathf.Min(near, (contacts[i] - lit).sqrMagnitude);
                    if (near > bestAway) { bestAway = near; best = i; }
                }
                // Zero means every remaining contact coincides with a placed light. Stopping here
                // avoids stacking lights, and the unused ones are switched off below.
                if (best < 0 || bestAway <= 0f) break;
                lightTargets.Add(contacts[best]);
            }
            for (int i = 0; i < lights.Length; i++)
            {
                Light source = lights[i];
                if (!source) continue;
                if (i >= lightTargets.Count) { source.enabled = false; continue; }
                source.transform.position = lightTargets[i];
                // For example, a radius of 100 gives a range of 22.
                source.range = LightRangeFactor * radius;
                source.intensity = LightIntensity;
                source.color = LightColor;
                source.enabled = true;
            }
        }

        /// <summary>
        /// Builds the glow, flame and ember systems and the light pool under the given root and adds this
        /// component to it. The flame system is copied from the given template when there is one,
        /// otherwise built from scratch. Emission is off on every system: particles are emitted
        /// explicitly from contact points.
        /// </summary>
        internal static ParticleSystem[] Build(GameObject root, ParticleSystem flameTemplate)
        {
            // Returned in the order glow, flames, embers.
            ParticleSystem[] systems = new[]
            {
                MakeSystem(root.transform, GlowChild, 8000, 0f, true),
                flameTemplate ? CopySystem(root.transform, FlameChild, flameTemplate, 6000)
                              : MakeSystem(root.transform, FlameChild, 6000, -0.05f, true),  // negative gravity: flames rise
                MakeSystem(root.transform, EmberChild, 6000, 0.4f, false),
            };
            for (int i = 0; i < LightPool; i++)
            {
                GameObject light = new GameObject(LightChildPrefix + i);
                light.transform.SetParent(root.transform, false);
                Light point = light.AddComponent<Light>();
                point.type = LightType.Point;
                point.shadows = LightShadows.None;
                point.color = LightColor;
                point.intensity = LightIntensity;
                point.enabled = false;
            }
            // The children must exist before the component is added, because its Awake finds them
            // by name.
            if (!root.GetComponent<StardeathContactGlow>()) root.AddComponent<StardeathContactGlow>();
            return systems;
        }

        private static ParticleSystem CopySystem(Transform parent, string name,
            ParticleSystem template, int max)
        {
            GameObject go = Object.Instantiate(template.gameObject, parent, false);
            go.name = name;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            ParticleSystem system = go.GetComponent<ParticleSystem>();
            // Drops any particles the copy brought over from the template.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            // The copy keeps the template's look; looping, simulation space, scaling and particle cap
            // are forced, and its own emission and shape are turned off.
            ParticleSystem.MainModule main = system.main;
            main.loop = true;
            main.playOnAwake = true;
            main.prewarm = false;
            // World space keeps emitted particles where they were emitted while the meteor moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.maxParticles = max;

            ParticleSystem.EmissionModule emission = system.emission;
            emission.enabled = false;               // emitted explicitly from contact points
            ParticleSystem.ShapeModule shape = system.shape;
            shape.enabled = false;

            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            if (renderer)
            {
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                // Lets particles grow to twice the viewport size before the renderer caps them.
                renderer.maxParticleSize = 2f;
            }
            return system;
        }

        private static ParticleSystem MakeSystem(Transform parent, string name, int max,
            float gravity, bool fadeInOut)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            ParticleSystem system = go.AddComponent<ParticleSystem>();
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = system.main;
            main.loop = true;
            main.playOnAwake = true;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.maxParticles = max;
            main.gravityModifier = gravity;  // negative: flames rise, embers arc down
            main.startColor = Color.white;   // white keeps the emit tint

            ParticleSystem.EmissionModule emission = system.emission;
            emission.enabled = false;        // emitted explicitly from contact points

            ParticleSystem.ShapeModule shape = system.shape;
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule overLife = system.colorOverLifetime;
            overLife.enabled = true;
            Gradient gradient = new Gradient();
            // Fading systems go from alpha 0 to full at 30% of life, then fade out. Others start
            // fully visible and fade after 60%.
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                fadeInOut
                    ? new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.3f), new GradientAlphaKey(0f, 1f) }
                    : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f) });
            overLife.color = gradient;

            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.maxParticleSize = 2f;
            return system;
        }
    }
}
