// Stand-in for RoR2 (absent here): KnockbackFinUtil, the Breaching Fin damage bonus on juggled victims.
using UnityEngine;

namespace RoR2
{
    public static partial class KnockbackFinUtil
    {
        public static float CalculatePostDamageModifer(CharacterBody victim)
        {
            int juggle = victim ? victim.GetBuffCount(DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount) : 0;
            return 1f + 0.1f * juggle;
        }

        public static void ModifyDamageInfo(ref DamageInfo damageInfo, CharacterBody attacker, CharacterBody victim)
        {
            On.RoR2.KnockbackFinUtil.Chain_ModifyDamageInfo(ModifyDamageInfoBody)(ref damageInfo, attacker, victim);
        }

        private static void ModifyDamageInfoBody(ref DamageInfo damageInfo, CharacterBody attacker, CharacterBody victim)
        {
            if (damageInfo != null && victim) damageInfo.damage *= CalculatePostDamageModifer(victim);
        }
    }
}
