// Stand-in for RoR2 (absent here): ReapState, the Harvester's reap: it hits the hurt boxes around it and extracts their souls.
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.Reaper
{
    public partial class ReapState : BaseState
    {
        public static float duration = 1.5f;
        public static float reapRadius = 12f;
        public static float damageCoefficient = 4f;
        private bool reaped;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!reaped && fixedAge >= duration * 0.5f && NetworkServer.active)
            {
                reaped = true;
                List<HurtBox> hurtBoxes = new List<HurtBox>();
                Vector3 center = characterBody ? characterBody.corePosition : transform.position;
                foreach (HurtBox hurtBox in Object.FindObjectsOfType<HurtBox>())
                    if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.body != characterBody
                        && (hurtBox.transform.position - center).sqrMagnitude <= reapRadius * reapRadius)
                        hurtBoxes.Add(hurtBox);
                HandleReapHits(hurtBoxes);
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public void HandleReapHits(List<HurtBox> hurtBoxes) =>
            On.EntityStates.Reaper.ReapState.Chain_HandleReapHits((s, h) => s.HandleReapHitsBody(h))(this, hurtBoxes);

        private void HandleReapHitsBody(List<HurtBox> hurtBoxes)
        {
            if (hurtBoxes == null) return;
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (HurtBox hurtBox in hurtBoxes)
            {
                HealthComponent target = hurtBox ? hurtBox.healthComponent : null;
                if (!target || !hit.Add(target)) continue;
                target.TakeDamage(new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = damageStat * damageCoefficient,
                    position = hurtBox.transform.position,
                    crit = RollCrit()
                });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
