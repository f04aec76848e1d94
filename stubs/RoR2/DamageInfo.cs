// Stand-in for RoR2 (absent here): DamageInfo, one hit's damage and who dealt it.
using UnityEngine;

namespace RoR2
{
    public partial class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType = DamageTypeCombo.Generic;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public bool canRejectForce = true;
        public HurtBox inflictedHurtbox;

        public void ModifyDamageInfo(HurtBox.DamageModifier damageModifier)
        {
            if (damageModifier == HurtBox.DamageModifier.Weak) crit = true;
            else if (damageModifier == HurtBox.DamageModifier.Barrier) damage *= 0.5f;
            else if (damageModifier == HurtBox.DamageModifier.SniperTarget) { damage *= 1.5f; damageColorIndex = DamageColorIndex.Sniper; }
        }
    }
}
