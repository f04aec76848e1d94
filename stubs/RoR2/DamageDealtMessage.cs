// Stand-in for RoR2 (absent here): the client-side notice of a damage dealt (raised by GlobalEventManager.onClientDamageNotified).
using UnityEngine;

namespace RoR2
{
    public partial class DamageDealtMessage
    {
        public GameObject victim;
        public GameObject attacker;
        public float damage;
        public bool crit;
        public Vector3 position;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public bool hitLowHealth;
    }
}
