// Stand-in for RoR2 (absent here): ProjectileDamage, the damage a projectile carries (amount, crit, force, type, colour).
using UnityEngine;

namespace RoR2.Projectile
{
    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }
}
