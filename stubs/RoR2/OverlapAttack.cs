// Stand-in for RoR2 (absent here): OverlapAttack, a melee attack that hits each enemy hurt box inside its hit box group once (its impact sound emitted from the server on each hit).
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class OverlapAttack
    {
        public struct OverlapInfo
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public Vector3 pushDirection;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public Vector3 forceVector;
        public float pushAwayForce;
        public float damage = 1f;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public HitBoxGroup hitBoxGroup;
        public GameObject hitEffectPrefab;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType = DamageTypeCombo.Generic;
        public int maximumOverlapTargets = 100;
        public readonly List<OverlapInfo> overlapList = new List<OverlapInfo>();
        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        public void addIgnoredHitList(HealthComponent healthComponent) { if (healthComponent && !ignoredHealthComponentList.Contains(healthComponent)) ignoredHealthComponentList.Add(healthComponent); }

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var attackerHealth = attacker ? attacker.GetComponent<HealthComponent>() : null;
            // Targets are found by testing every registered hurt box against the hit boxes, unlike
            // RoR2, which collects colliders with physics overlap-box queries.
            foreach (var hurtBox in HurtBox.readOnlyHurtBoxesList)
            {
                if (overlapList.Count >= maximumOverlapTargets) break;
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.isActiveAndEnabled) continue;
                var health = hurtBox.healthComponent;
                if (ignoredHealthComponentList.Contains(health)) continue;
                if (health == attackerHealth && attackerFiltering != AttackerFiltering.AlwaysHitSelf && attackerFiltering != AttackerFiltering.AlwaysHit) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(health, teamIndex) && health != attackerHealth) continue;
                Vector3 point = hurtBox.center;
                Collider shape = hurtBox.collider;
                bool inside = false;
                // A hurt box is hit when its collider reaches into the box (its bounds' point nearest the box centre).
                foreach (var hitBox in hitBoxGroup.hitBoxes) if (hitBox && hitBox.gameObject.activeInHierarchy && hitBox.Contains(shape ? shape.bounds.ClosestPoint(hitBox.transform.position) : point)) { inside = true; break; }
                if (!inside) continue;
                ignoredHealthComponentList.Add(health);
                Vector3 push = (point - hitBoxGroup.transform.position);
                push.y = 0f;
                overlapList.Add(new OverlapInfo { hurtBox = hurtBox, hitPosition = point, pushDirection = push.sqrMagnitude > 0f ? push.normalized : Vector3.zero });
                hitResults?.Add(hurtBox);
            }
            bool hit = overlapList.Count > 0;
            // On a client the found hits are neither applied nor sent anywhere, unlike RoR2, whose
            // client sends its hits to the server to be applied there.
            if (NetworkServer.active) ProcessHits();
            return hit;
        }

        private void ProcessHits()
        {
            foreach (var info in overlapList)
            {
                if (!info.hurtBox || !info.hurtBox.healthComponent) continue;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = info.hitPosition,
                    force = forceVector + pushAwayForce * info.pushDirection, procChainMask = procChainMask, procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex, damageType = damageType, inflictedHurtbox = info.hurtBox,
                };
                damageInfo.ModifyDamageInfo(info.hurtBox.damageModifier);
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, info.hitPosition, -info.pushDirection, true);
                var victim = info.hurtBox.healthComponent.gameObject;
                info.hurtBox.healthComponent.TakeDamage(damageInfo);
                if (impactSound != NetworkSoundEventIndex.Invalid) EntitySoundManager.EmitSoundServer(impactSound, victim);
                var gem = GlobalEventManager.EnsureInstance();
                gem.OnHitEnemy(damageInfo, victim);
                gem.OnHitAll(damageInfo, victim);
            }
            overlapList.Clear();
        }
    }
}
