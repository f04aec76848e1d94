// Stand-in for RoR2 (absent here): LightIntensityCurve, driving a light's intensity along a curve over timeMax seconds.
using UnityEngine;

namespace RoR2
{
    public partial class LightIntensityCurve : MonoBehaviour
    {
        public AnimationCurve curve;
        public float timeMax = 1f;
        public bool loop;
        private float time;
        private Light lightComponent;
        private float maxIntensity;

        private void Start()
        {
            lightComponent = GetComponent<Light>();
            if (lightComponent) maxIntensity = lightComponent.intensity;
        }

        private void Update()
        {
            time += Time.deltaTime;
            if (loop && timeMax > 0f) time %= timeMax;
            if (lightComponent && curve != null) lightComponent.intensity = maxIntensity * curve.Evaluate(timeMax > 0f ? time / timeMax : 1f);
        }
    }
}
