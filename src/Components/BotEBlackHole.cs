using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering.PostProcessing;

namespace PhainonMod.Components
{
    /// <summary>
    /// A gravity effect whose vanilla timings are compressed to a given wind-up.
    /// </summary>
    public class BotEBlackHole : MonoBehaviour
    {
        internal const string ScaleChild = "Scale";
        internal const float VanillaGrowTime = 5f;
        internal const float VanillaLightTime = 4f;
        internal const float VanillaSphereRadius = 15.75f;

        /// <summary>The sphere's radius, fixed at spawn.</summary>
        internal float SphereRadius { get; private set; }
        /// <summary>
        /// Spawns one compressed gravity effect: <paramref name="lead"/> is the parent's real wind-up, and the
        /// vanilla animations are compressed to fit it with <see cref="Compress"/>.
        /// </summary>
        internal static BotEBlackHole Spawn(GameObject prefab, Vector3 origin, float sphereRadius, float lead)
        {
            if (!prefab)
            {
                return null;
            }
            GameObject instance = Object.Instantiate(prefab, origin, Quaternion.identity);
            // Scales against the vanilla radius, so 31.5 gives 2× size.
            instance.transform.localScale = Vector3.one * (sphereRadius / VanillaSphereRadius);
            // Reuses the component if the prefab already carries one.
            BotEBlackHole blackHole = instance.GetComponent<BotEBlackHole>();
            if (!blackHole)
            {
                blackHole = instance.AddComponent<BotEBlackHole>();
            }
            blackHole.SphereRadius = sphereRadius;
            // Floored at 0.05 s, so the speed factor never exceeds 100.
            blackHole.Compress(Mathf.Max(lead, 0.05f));
            return blackHole;
        }
        /// <summary>
        /// Fits everything that runs on the vanilla grow time to the lead: every particle system's simulation
        /// speed (loops capped at <see cref="LoopSpeedCap"/>), the post-process, light and shake timers.
        /// </summary>
        private void Compress(float lead)
        {
            // A lead of 2.5 s makes everything run at 2× speed.
            float factor = VanillaGrowTime / lead;
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                // One-shot systems take the full factor so they finish within the lead; only
                // looping ones are capped.
                main.simulationSpeed = main.loop ? Mathf.Min(factor, LoopSpeedCap) : factor;
            }
            foreach (PostProcessDuration pass in GetComponentsInChildren<PostProcessDuration>(true))
            {
                if (PostProcessWeight <= 0f)
                {
                    // A weight of zero or less turns the whole-screen pass off.
                    pass.enabled = false;
                    PostProcessVolume volume = pass.ppVolume;
                    if (volume)
                    {
                        volume.weight = 0f;
                        volume.enabled = false;
                    }
                    continue;
                }
                pass.maxDuration = lead;
                pass.ppWeightCurve = Scaled(pass.ppWeightCurve, PostProcessWeight);
            }
            foreach (LightIntensityCurve light in GetComponentsInChildren<LightIntensityCurve>(true))
            {
                // The light finishes its curve at 80% of the lead.
                light.timeMax = lead * 0.8f;
            }
            foreach (ShakeEmitter shake in GetComponentsInChildren<ShakeEmitter>(true))
            {
                shake.duration = lead;
            }
        }
        private static AnimationCurve Scaled(AnimationCurve curve, float factor)
        {
            if (curve == null)
            {
                // With no curve, a linear ramp from 0 up to the factor is used.
                return AnimationCurve.Linear(0f, 0f, 1f, factor);
            }
            // The keyframes are cloned before scaling, so the prefab's own curve is never written through.
            Keyframe[] keys = curve.keys;
            for (int index = 0; index < keys.Length; index++)
            {
                keys[index].value *= factor;
                keys[index].inTangent *= factor;
                keys[index].outTangent *= factor;
            }
            // Wrap modes are carried over, so scaling doesn't change behaviour past the ends.
            return new AnimationCurve(keys) { preWrapMode = curve.preWrapMode, postWrapMode = curve.postWrapMode };
        }

        /// <summary>Cap on looping emitters' simulation speed.</summary>
        internal static float LoopSpeedCap = 2f;
        /// <summary>Scale on the whole-screen pass's weight; 0 or less turns the pass off.</summary>
        internal static float PostProcessWeight = 0.5f;
    }
}
