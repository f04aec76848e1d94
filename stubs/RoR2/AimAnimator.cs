// Stand-in for RoR2 (absent here): AimAnimator, turns a model's aim pitch and yaw toward the body's aim direction within limits (written to the Animator's aim parameters).
using UnityEngine;

namespace RoR2
{
    public partial class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMax = 60f;
        public float pitchRangeMin = -60f;
        public float yawRangeMin = -60f;
        public float yawRangeMax = 60f;
        public float pitchGiveupRange = 30f;
        public float yawGiveupRange = 10f;
        public float giveupDuration = 3f;
        public float raisedApproachSpeed = 720f;
        public float smoothTime = 0.1f;
        public bool fullYaw;
        public float currentPitch { get; private set; }
        public float currentYaw { get; private set; }
        private Animator animator;

        // The animator an AimAnimator drives, kept so a rig swap can point the AimAnimator at another model's animator.
        public partial class AimAnimatorState
        {
            public readonly Animator animator;

            public AimAnimatorState(Animator animator) { this.animator = animator; }

            public void ApplyStateTo(AimAnimator aimAnimator) => aimAnimator.animator = animator;
        }

        private void Awake()
        {
            if (!animator) animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (!inputBank) return;
            Vector3 aim = inputBank.aimDirection;
            Vector3 forward = directionComponent ? directionComponent.forward : transform.forward;
            PitchYawPair aimAngles = PitchYawPair.FromLookVector(aim);
            PitchYawPair bodyAngles = PitchYawPair.FromLookVector(forward);
            float pitch = -aimAngles.pitch;
            float yaw = Mathf.DeltaAngle(bodyAngles.yaw, aimAngles.yaw);
            if (!fullYaw) yaw = Mathf.Clamp(yaw, yawRangeMin, yawRangeMax);
            pitch = Mathf.Clamp(pitch, pitchRangeMin, pitchRangeMax);
            // Both angles move at raisedApproachSpeed with no give-up and no smoothing, unlike
            // RoR2, which uses the give-up ranges, giveupDuration and smoothTime to ease the model
            // back to rest when the aim stays past its limits; those fields are read nowhere here.
            float step = raisedApproachSpeed * Time.deltaTime;
            currentPitch = Mathf.MoveTowards(currentPitch, pitch, step);
            currentYaw = Mathf.MoveTowards(currentYaw, yaw, step);
            if (animator)
            {
                animator.SetFloat("aimPitchCycle", Mathf.InverseLerp(pitchRangeMin, pitchRangeMax, currentPitch));
                animator.SetFloat("aimYawCycle", Mathf.InverseLerp(yawRangeMin, yawRangeMax, currentYaw));
            }
        }
    }
}
