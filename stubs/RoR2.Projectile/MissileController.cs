// Stand-in for RoR2 (absent here): MissileController, a homing missile's flight: speeds up and turns toward its target.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class MissileController : MonoBehaviour
    {
        public float maxVelocity = 25f;
        public float acceleration = 3f;
        public float deathTimer = 10f;
        public float maxSeekDistance = 40f;
        public Transform target;
        private float speed;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            speed = Mathf.Min(maxVelocity, speed + acceleration * maxVelocity * Time.fixedDeltaTime);
            if (target && (target.position - transform.position).sqrMagnitude <= maxSeekDistance * maxSeekDistance)
            {
                Vector3 direction = target.position - transform.position;
                if (direction.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), 180f * Time.fixedDeltaTime);
            }
            transform.position += transform.forward * (speed * Time.fixedDeltaTime);
            if (age >= deathTimer) Destroy(gameObject);
        }
    }
}
