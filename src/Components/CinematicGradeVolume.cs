/*
 * Wraps a global post-process volume tied to a camera rig and drives its weight over time. Create
 * builds the volume inactive at weight 0, hands it to the rig as exclusive, then activates it.
 * FadeTo and Pulse set up a weight curve that Update advances each frame through SetWeight.
 * LiveGrades counts live instances whose profile had ColorGrading, raised in Create and lowered
 * once in OnDestroy. An instance destroys itself when its rig or volume is gone or after MaxLife
 * seconds.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
namespace PhainonMod.Components
{
    public class CinematicGradeVolume : MonoBehaviour
    {
        internal CameraRigController rig;
        internal PostProcessVolume volume;
        /// <summary>
        /// Hard life limit in seconds, checked against age in Update.
        /// </summary>
        internal const float MaxLife = 30f;
        private bool countsAsGrade;
        private float weight, from, to, fadeTime, fadeAge;
        private bool pulse, destroyAtEnd;
        private float age;
        internal static int LiveGrades { get; private set; }
        internal static CinematicGradeVolume Create(CameraRigController rig, PostProcessProfile profile, string name)
        {
            // Returns null without a rig, scene camera or profile.
            if (!rig || !rig.sceneCam || !profile) return null;
            var graded = profile.HasSettings<ColorGrading>();
            if (graded) CinematicFx.MatchStage(rig.sceneCam);
            var host = new GameObject(name);
            // Kept inactive while the volume and behaviour are configured, so they enable only
            // once fully set up.
            host.SetActive(false);
            host.layer = LayerIndex.postProcess.intVal;
            var volume = host.AddComponent<PostProcessVolume>();
            volume.isGlobal = true;
            volume.priority = CinematicFx.GradePriority;
            volume.weight = 0f;
            volume.sharedProfile = profile;
            rig.SetPostProcessVolumeExclusive(volume);
            var behaviour = host.AddComponent<CinematicGradeVolume>();
            behaviour.rig = rig;
            behaviour.volume = volume;
            behaviour.countsAsGrade = graded;
            if (graded) LiveGrades++;
            host.SetActive(true);
            return behaviour;
        }
        private void OnDestroy()
        {
            if (!countsAsGrade) return;
            // Cleared first so the count is lowered only once per instance.
            countsAsGrade = false;
            LiveGrades--;
        }
        internal void SetProfile(PostProcessProfile profile)
        {
            // Skips a repeat of the current profile; after a change the settings-changed event is
            // dispatched so the new profile takes effect.
            if (!volume || !profile || volume.sharedProfile == profile) return;
            volume.sharedProfile = profile;
            PostProcessVolume.DispatchVolumeSettingsChangedEvent();
        }
        internal void FadeTo(float target, float duration, bool destroy = false)
        {
            pulse = false;
            from = weight;
            // A fade starts from the current weight; a zero duration applies the target at once
            // and may destroy immediately.
            to = Mathf.Clamp01(target);
            fadeTime = Mathf.Max(0f, duration);
            fadeAge = 0f;
            destroyAtEnd = destroy;
            if (fadeTime <= 0f)
            {
                SetWeight(to);
                if (destroyAtEnd) Destroy(gameObject);
            }
        }
        internal void Pulse(float peak, float duration)
        {
            pulse = true;
            from = Mathf.Clamp01(peak);
            to = 0f;
            // Jumps straight to the peak, then falls to 0 over at least 0.01 seconds; a pulse
            // never destroys the volume.
            fadeTime = Mathf.Max(0.01f, duration);
            fadeAge = 0f;
            destroyAtEnd = false;
            SetWeight(from);
        }
        private void Update()
        {
            age += Time.deltaTime;
            if (!rig || !volume || age > MaxLife)
            {
                Destroy(gameObject);
                return;
            }
            // With no fade running the weight stays where it is.
            if (fadeTime <= 0f || fadeAge >= fadeTime) return;
            fadeAge += Time.deltaTime;
            var linear = Mathf.Clamp01(fadeAge / fadeTime);
            // Pulse uses a quadratic ease-out (three quarters of the drop done at half time),
            // while FadeTo uses SmoothStep.
            var eased = pulse ? 1f - (1f - linear) * (1f - linear)
                              : Mathf.SmoothStep(0f, 1f, linear);
            SetWeight(Mathf.Lerp(from, to, eased));
            if (linear >= 1f && destroyAtEnd) Destroy(gameObject);
        }
        private void SetWeight(float value)
        {
            weight = value;
            if (!volume) return;
            volume.weight = value;
            PostProcessVolume.DispatchVolumeSettingsChangedEvent();
        }
    }
}
