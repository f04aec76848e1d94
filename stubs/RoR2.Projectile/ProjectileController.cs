// Stand-in for RoR2 (absent here): ProjectileController, a fired projectile's owner, team, proc chain and ghost; it hits the first enemy body it reaches.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public partial class ProjectileController : NetworkBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public ProjectileGhostController ghost;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public TeamFilter teamFilter;
        public Collider[] myColliders;
        public float impactRadius = 1f;
        public bool destroyOnImpact = true;
        private bool started;

        private void Awake()
        {
            teamFilter = GetComponent<TeamFilter>();
            myColliders = GetComponentsInChildren<Collider>();
        }

        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);

        private void Start() => On.RoR2.Projectile.ProjectileController.Chain_Start(s => s.StartBody())(this);

        private void StartBody()
        {
            started = true;
            if (ghostPrefab)
            {
                GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = ghostObject.GetComponent<ProjectileGhostController>() ?? ghostObject.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }

        /// <summary>
        /// In this stub the projectile finds its victim with a distance check against every body on
        /// each physics frame and deals the damage itself; in RoR2, hits come from physics
        /// collisions, and separate impact components on the projectile deal the damage.
        /// </summary>
        private void FixedUpdate()
        {
            if (!started) return;
            TeamIndex team = teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!body || body.gameObject == owner || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body.teamComponent && body.teamComponent.teamIndex == team) continue;
                if ((body.corePosition - transform.position).sqrMagnitude > (impactRadius + body.radius) * (impactRadius + body.radius)) continue;
                Impact(body);
                return;
            }
        }

        private void Impact(CharacterBody victim)
        {
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                var damageInfo = new DamageInfo
                {
                    damage = projectileDamage.damage,
                    crit = projectileDamage.crit,
                    attacker = owner,
                    inflictor = gameObject,
                    position = transform.position,
                    force = transform.forward * projectileDamage.force,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageType = projectileDamage.damageType,
                    damageColorIndex = projectileDamage.damageColorIndex
                };
                victim.healthComponent.TakeDamage(damageInfo);
                if (GlobalEventManager.instance) GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
            }
            if (destroyOnImpact)
            {
                if (ghost) Destroy(ghost.gameObject);
                Destroy(gameObject);
            }
        }
    }
}
