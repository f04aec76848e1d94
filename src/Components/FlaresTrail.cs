using UnityEngine;

namespace PhainonMod.Components
{
    // One flare's trail: it follows the body until Stop() detaches it to world space, ends the trails' and particles'
    // emission and fades the light out, then destroys itself once what was emitted has died out.
    // A watchdog stops it if nothing else does.
    internal sealed class FlaresTrail : MonoBehaviour
    {
        // Seconds after which the trail stops itself.
        internal const float Watchdog = 3f;

        // Time the light takes to fade out after the stop.
        internal const float LightFade = 0.15f;

        // Spawns a trail at the body's core, parented to the body.
        internal static FlaresTrail Spawn(RoR2.CharacterBody body)
        {
            var prefab = PhainonMod.Visuals.PhainonEffects.flaresTrail;
            if (!prefab || !body) return null;
            var instance = UnityEngine.Object.Instantiate(prefab, body.corePosition, Quaternion.identity);
            instance.name = prefab.name;
            // World position is kept, so the trail starts at the core and then follows the body.
            instance.transform.SetParent(body.transform, true);
            instance.SetActive(true);
            // Null when the prefab has no FlaresTrail component.
            return instance.GetComponent<FlaresTrail>();
        }

        private TrailRenderer[] trails = new TrailRenderer[0];
        private ParticleSystem[] systems = new ParticleSystem[0];
        private Light glow;
        private float glowIntensity;
        private float linger;
        private float age;
        private bool stopped;

        private void Awake()
        {
            trails = GetComponentsInChildren<TrailRenderer>(true);
            systems = GetComponentsInChildren<ParticleSystem>(true);
            glow = GetComponentInChildren<Light>(true);
            glowIntensity = glow ? glow.intensity : 0f;
            // Linger is the longest a trail point or particle can live, so the destroy waits for
            // the slowest. For example, a trail time of 0.4 and a particle lifetime of 1.2 give
            // 1.2.
            foreach (var trail in trails)
                linger = Mathf.Max(linger, trail.time);
            foreach (var system in systems)
                linger = Mathf.Max(linger, MaxOf(system.main.startLifetime));
        }

        private void OnEnable()
        {
            foreach (var trail in trails)
            {
                // Clearing drops points left from an earlier enable, so no streak is drawn from an
                // old position.
                trail.Clear();
                trail.emitting = true;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (stopped)
            {
                if (glow && glow.intensity > 0f)
                    glow.intensity = Mathf.MoveTowards(glow.intensity, 0f, glowIntensity * Time.deltaTime / LightFade);
                return;
            }
            // Age counts from creation and is not reset on enable.
            if (age > Watchdog) Stop();
        }

        // Detach to world space, switch the emission off and schedule the destroy; idempotent.
        internal void Stop()
        {
            if (stopped) return;
            stopped = true;
            // Once detached, the trail emitted so far stays in place instead of being dragged
            // after the moving body.
            transform.SetParent(null, true);
            foreach (var trail in trails)
            {
                if (trail) trail.emitting = false;
            }
            foreach (var system in systems)
            {
                if (!system) continue;
                system.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            // The destroy waits at least for the light fade. For example, linger 1.2 gives a
            // destroy 1.3 s after the stop.
            Object.Destroy(gameObject, Mathf.Max(linger, LightFade) + 0.1f);
        }

        // Largest startLifetime across the curve's modes (constant, random between two constants, or the curve's multiplier).
        private static float MaxOf(ParticleSystem.MinMaxCurve curve)
        {
            switch (curve.mode)
            {
                case ParticleSystemCurveMode.Constant: return curve.constant;
                case ParticleSystemCurveMode.TwoConstants: return curve.constantMax;
                // In the curve modes the multiplier is taken as the lifetime.
                default: return curve.curveMultiplier;
            }
        }
    }
}
