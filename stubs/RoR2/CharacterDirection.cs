// Stand-in for RoR2 (absent here): CharacterDirection, the body's facing (yaw) that turns toward its move vector each fixed step.
using UnityEngine;

namespace RoR2
{
    public partial class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public RootMotionAccumulator rootMotionAccumulator;
        public bool driveFromRootRotation;
        public float turnSpeed = 720f;
        public Vector3 moveVector;
        public float yaw;
        public float xRotationVelocity;
        public float yRotationVelocity;
        private float yawVelocity;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 0.0001f) yaw = Quaternion.LookRotation(value).eulerAngles.y;
                Apply();
            }
        }

        private void Start()
        {
            if (targetTransform) yaw = targetTransform.eulerAngles.y;
            else yaw = transform.eulerAngles.y;
        }

        private void FixedUpdate() => Simulate(Time.fixedDeltaTime);

        public void Simulate(float deltaTime) => On.RoR2.CharacterDirection.Chain_Simulate((s, d) => s.SimulateBody(d))(this, deltaTime);

        /// <summary>
        /// This stub never reads driveFromRootRotation. In RoR2, the flag turns the body by the
        /// model's root rotation.
        /// </summary>
        private void SimulateBody(float deltaTime)
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 0.0001f)
            {
                float targetYaw = Quaternion.LookRotation(flat).eulerAngles.y;
                float newYaw = Mathf.MoveTowardsAngle(yaw, targetYaw, turnSpeed * deltaTime);
                yawVelocity = deltaTime > 0f ? Mathf.DeltaAngle(yaw, newYaw) / deltaTime : 0f;
                yaw = newYaw;
            }
            else yawVelocity = 0f;
            yRotationVelocity = yawVelocity;
            Apply();
        }

        private void Apply()
        {
            if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }
}
