using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Spawns Soulscorch's line effect scaled to a given length and width: the Size child is stretched
    /// along the line, and every particle burst count is multiplied by (length x width) / the vanilla
    /// footprint, clamped between 1x and 10x.
    /// </summary>
    public class SoulscorchLine : MonoBehaviour
    {
        internal const string SizeChild = "Size";
        internal const string IndicatorChild = "IndicatorFX";
        internal const string FireChild = "FireFX";
        internal const float Height = 201.244f;                 // vertical scale of the Size child
        internal const float Linger = 2f;                       // seconds before the instance is destroyed
        internal const float VanillaArea = 900f;                // 30m x 30m
        internal const float MinBurstFactor = 1f;               // never below vanilla even for lines smaller than the template
        internal const float MaxBurstFactor = 10f;

        /// <summary>
        /// For example, 60 × 30 / 900 = 2x the bursts, while 200 × 100 / 900 ≈ 22 is clamped to
        /// 10x.
        /// </summary>
        internal static float BurstFactor(float length, float width) =>
            Mathf.Clamp(length * width / VanillaArea, MinBurstFactor, MaxBurstFactor);

        internal static void Spawn(GameObject prefab, Vector3 origin, Quaternion rotation, float length, float width)
        {
            if (!prefab) return;
            GameObject instance = Object.Instantiate(prefab, origin, rotation);
            Transform size = instance.transform.Find(SizeChild);
            if (size)
            {
                // Centres the stretched child halfway along local z, so it covers the line from
                // the origin out to length.
                size.localPosition = new Vector3(0f, 0f, length * 0.5f);
                size.localScale = new Vector3(width, Height, length);
            }
            ScaleBursts(instance, BurstFactor(length, width));
            Destroy(instance, Linger);
        }

        /// <summary>
        /// Multiplies each burst's count in place, keeping its timings, raises maxParticles to the new
        /// total, and restarts the system so the scaled bursts fire.
        /// </summary>
        private static void ScaleBursts(GameObject instance, float factor)
        {
            // A factor of 1 leaves the template's bursts as they are and skips the restart.
            if (Mathf.Approximately(factor, 1f)) return;
            ParticleSystem[] systems = instance.GetComponentsInChildren<ParticleSystem>();
            for (int s = 0; s < systems.Length; s++)
            {
                ParticleSystem.EmissionModule emission = systems[s].emission;
                int count = emission.burstCount;
                if (count == 0) continue;
                ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[count];
                emission.GetBursts(bursts);
                float peak = 0f;
                for (int b = 0; b < count; b++)
                {
                    ParticleSystem.MinMaxCurve c = bursts[b].count;
                    c.constantMin *= factor;
                    c.constantMax *= factor;
                    bursts[b].count = c;
                    // The sum of every burst's maximum. maxParticles is raised to at least this
                    // and never lowered.
                    peak += c.constantMax;
                }
                emission.SetBursts(bursts);
                ParticleSystem.MainModule main = systems[s].main;
                main.maxParticles = Mathf.Max(main.maxParticles, Mathf.CeilToInt(peak));
                // Restarting clears anything emitted at instantiation and replays the bursts with
                // the scaled counts.
                systems[s].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                systems[s].Play(false);
            }
        }
    }
}
