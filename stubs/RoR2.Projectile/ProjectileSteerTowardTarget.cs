// Stand-in for RoR2 (absent here): ProjectileSteerTowardTarget, turning a projectile toward its target at a rotation speed.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed = 90f;
        public Transform target;

        private void FixedUpdate()
        {
            if (!target) return;
            Vector3 direction = target.position - transform.position;
            if (direction.sqrMagnitude < 1e-6f) return;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.fixedDeltaTime);
        }
    }
}
