// Stand-in for RoR2 (absent here): FireProjectileInfo, everything needed to fire one projectile.
using UnityEngine;

namespace RoR2.Projectile
{
    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;
        public float speedOverride;
        /// <summary>
        /// Here any speed above 0 counts as an override; in RoR2, setting speedOverride to any
        /// value turns the override on.
        /// </summary>
        public bool useSpeedOverride => speedOverride > 0f;
    }
}
