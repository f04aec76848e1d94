// Stand-in for RoR2 (absent here): ProjectileManager, which instantiates a projectile prefab and gives it its owner, team, damage and speed.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class ProjectileManager : MonoBehaviour
    {
        private static ProjectileManager instanceValue;
        public static ProjectileManager instance
        {
            get
            {
                if (!instanceValue) instanceValue = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
                return instanceValue;
            }
        }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
            => FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit, damageColorIndex = damageColorIndex, target = target, speedOverride = speedOverride });

        /// <summary>
        /// This stub only instantiates the prefab on the local machine; RoR2 fires projectiles on
        /// the server and spawns them over the network, and a client sends the server a request
        /// instead.
        /// </summary>
        public GameObject FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return null;
            GameObject projectile = Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.procChainMask = info.procChainMask;
            }
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = info.owner ? TeamComponent.GetObjectTeam(info.owner) : TeamIndex.Neutral;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = info.damage;
                projectileDamage.force = info.force;
                projectileDamage.crit = info.crit;
                projectileDamage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) projectileDamage.damageType = info.damageTypeOverride.Value;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
            ProjectileSteerTowardTarget steer = projectile.GetComponent<ProjectileSteerTowardTarget>();
            if (steer && info.target) steer.target = info.target.transform;
            return projectile;
        }
    }
}
