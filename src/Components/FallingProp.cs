using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    // Drops the prop from a start point to its impact point with an eased-in fall, spinning it
    // on the way. The effect data, when present, supplies the impact point, start point and
    // fall time.
    public class FallingProp : MonoBehaviour
    {
        // Distance above the settled point, straight up.
        public float height = 25f;
        public float duration = 0.5f;
        public bool spin = true;
        public float spinSpeed = 540f;

        private Vector3 impact;
        private Vector3 start;
        private float fall;
        private float time;
        private Vector3 spinAxis;
        private bool dataRead;

        /// <summary>
        /// This runs on every pooled reuse, so all per-life state is reset here.
        /// </summary>
        private void OnEnable()
        {
            // Defaults from the component; overwritten by the effect data when it is there.
            impact = transform.position;
            start = impact + Vector3.up * height;
            fall = duration;
            dataRead = false;
            ReadData();
            SetTimer();
            time = 0f;
            // Each life gets a new random spin axis.
            spinAxis = Random.onUnitSphere;
            transform.position = fall > 0f ? start : impact;
            ClearTrails();
        }

        // Clears trails and particles left over from a previous pooled life.
        private void ClearTrails()
        {
            foreach (var trail in GetComponentsInChildren<TrailRenderer>(true))
                trail.Clear();
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                // Particles are stopped with clearing and then restarted, so old particles from
                // the last position vanish.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ps.Play(true);
            }
        }

        // False when the effect data isn't available yet.
        private bool ReadData()
        {
            var effect = GetComponent<EffectComponent>();
            if (!effect || effect.effectData == null) return false;
            dataRead = true;
            impact = effect.effectData.origin;
            // genericBool marks that a start point was supplied.
            start = effect.effectData.genericBool ? effect.effectData.start : impact + Vector3.up * height;
            // Zero or negative keeps the component's duration.
            if (effect.effectData.genericFloat > 0f) fall = effect.effectData.genericFloat;
            return true;
        }

        // The prop's lifetime matches the fall.
        private void SetTimer()
        {
            var timer = GetComponent<DestroyOnTimer>();
            // The prop's lifetime is set to the fall time.
            if (timer) timer.duration = fall;
        }

        private void Update()
        {
            // The data may arrive after OnEnable. time isn't reset here, so the part of the fall
            // already elapsed still counts.
            if (!dataRead && ReadData())
            {
                SetTimer();
                transform.position = fall > 0f ? start : impact;
                // Without this, the jump to the new start would leave a trail streak.
                ClearTrails();
            }
            time += Time.deltaTime;
            float t = fall > 0f ? Mathf.Clamp01(time / fall) : 1f;
            // Squaring t eases the fall in: halfway through the fall time, a quarter of the
            // distance is covered. With a fall of 0 the prop sits at impact.
            transform.position = Vector3.LerpUnclamped(start, impact, t * t);
            // Spin doesn't stop at t = 1. At the defaults, 540 deg/s over 0.5 s turns the prop 270
            // degrees during the fall.
            if (spin) transform.Rotate(spinAxis, spinSpeed * Time.deltaTime, Space.World);
        }
    }
}
