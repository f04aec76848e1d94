// Stand-in for RoR2 (absent here): ProjectileSimple, straight-line flight at a forward speed for a lifetime (moved by the frame loop, no physics).
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        public bool enableVelocityOverLifetime;
        public AnimationCurve velocityOverLifetime;
        public bool oscillate;
        public float oscillateMagnitude = 20f;
        public float oscillateSpeed;
        public Vector3 velocity { get; private set; }
        private float stopwatch;
        private Rigidbody rigidbodyComponent;

        private void Awake() => rigidbodyComponent = GetComponent<Rigidbody>();
        private void Start() => SetForwardSpeed(desiredForwardSpeed);

        public void SetForwardSpeed(float speed)
        {
            velocity = transform.forward * speed;
            if (rigidbodyComponent && !rigidbodyComponent.isKinematic) rigidbodyComponent.velocity = velocity;
        }

        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (updateAfterFiring || enableVelocityOverLifetime)
            {
                float speed = desiredForwardSpeed * (enableVelocityOverLifetime && velocityOverLifetime != null ? velocityOverLifetime.Evaluate(stopwatch / lifetime) : 1f);
                SetForwardSpeed(speed);
            }
            Vector3 step = velocity * Time.fixedDeltaTime;
            if (oscillate) step += transform.right * (Mathf.Sin(stopwatch * oscillateSpeed) * oscillateMagnitude * Time.fixedDeltaTime);
            transform.position += step;
            if (stopwatch >= lifetime) Destroy(gameObject);
        }
    }
}
