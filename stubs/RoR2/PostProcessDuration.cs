// Stand-in for RoR2 (absent here): PostProcessDuration, fading a post-process volume's weight along a curve over maxDuration.
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace RoR2
{
    public partial class PostProcessDuration : MonoBehaviour
    {
        public PostProcessVolume ppVolume;
        public AnimationCurve ppWeightCurve;
        public float maxDuration = 1f;
        public bool destroyOnEnd;
        private float stopwatch;

        private void Update()
        {
            stopwatch += Time.deltaTime;
            if (ppVolume && ppWeightCurve != null) ppVolume.weight = ppWeightCurve.Evaluate(maxDuration > 0f ? stopwatch / maxDuration : 1f);
            if (destroyOnEnd && stopwatch >= maxDuration) Destroy(gameObject);
        }
    }
}
