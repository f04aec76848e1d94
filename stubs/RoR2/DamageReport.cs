// Stand-in for RoR2 (absent here): DamageReport, what a hit did to its victim and who was involved.
using UnityEngine;

namespace RoR2
{
    public partial class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly CharacterMaster victimMaster;
        public readonly TeamIndex victimTeamIndex;
        public readonly bool victimIsBoss;
        public readonly bool victimIsElite;
        public readonly bool victimIsChampion;
        public readonly BodyIndex victimBodyIndex;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly CharacterMaster attackerMaster;
        public readonly CharacterMaster attackerOwnerMaster;
        public readonly TeamIndex attackerTeamIndex;
        public readonly BodyIndex attackerBodyIndex;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;
        public readonly DotController.DotIndex dotType;
        public readonly DamageTypeCombo damageType;
        public bool hitLowHealth;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            damageType = damageInfo.damageType;
            dotType = damageInfo.dotIndex;
            attacker = damageInfo.attacker;
            victimTeamIndex = TeamIndex.None;
            attackerTeamIndex = TeamIndex.None;
            victimBodyIndex = attackerBodyIndex = BodyIndex.None;
            if (victim)
            {
                victimBody = victim.body;
                if (victimBody)
                {
                    victimTeamIndex = victimBody.teamIndex;
                    victimBodyIndex = victimBody.bodyIndex;
                    victimMaster = victimBody.master;
                    victimIsChampion = victimBody.isChampion;
                    victimIsElite = victimBody.isElite;
                    victimIsBoss = victimBody.isBoss;
                }
            }
            if (attacker)
            {
                attackerBody = attacker.GetComponent<CharacterBody>();
                if (attackerBody)
                {
                    attackerTeamIndex = attackerBody.teamIndex;
                    attackerBodyIndex = attackerBody.bodyIndex;
                    attackerMaster = attackerBody.master;
                    if (attackerMaster && attackerMaster.minionOwnership) attackerOwnerMaster = attackerMaster.minionOwnership.ownerMaster;
                }
                else attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
            }
        }
    }
}
