// Stand-in for RoR2 (absent here): BoomerangProjectile, flying out for a while and then back to its owner.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class BoomerangProjectile : MonoBehaviour
    {
        public float travelSpeed = 40f;
        public float transitionDuration = 1f;
        public float distanceMultiplier = 1f;
        private float age;
        private ProjectileController controller;

        private void Awake() => controller = GetComponent<ProjectileController>();

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            Vector3 direction = transform.forward;
            if (age > transitionDuration * distanceMultiplier && controller && controller.owner)
            {
                Vector3 back = controller.owner.transform.position - transform.position;
                if (back.sqrMagnitude < 1f) { Destroy(gameObject); return; }
                direction = back.normalized;
            }
            transform.position += direction * (travelSpeed * Time.fixedDeltaTime);
        }
    }
}
