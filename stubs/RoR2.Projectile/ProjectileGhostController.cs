// Stand-in for RoR2 (absent here): ProjectileGhostController, the visual copy of a projectile that follows it.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void LateUpdate()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }
}
