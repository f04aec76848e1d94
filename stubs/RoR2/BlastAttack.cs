// Stand-in for RoR2 (absent here): BlastAttack, an area attack that hits each enemy whose hurt boxes lie within its radius, with falloff.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public Vector3 hitNormal;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType = DamageTypeCombo.Generic;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public bool canRejectForce = true;
        public GameObject impactEffect;

        private float Falloff(float distance)
        {
            float t = radius > 0f ? Mathf.Clamp01(distance / radius) : 0f;
            switch (falloffModel)
            {
                case FalloffModel.Linear: return 1f - t;
                case FalloffModel.SweetSpot: return t < 0.25f ? 1f : 1f - 0.5f * (t - 0.25f) / 0.75f;
                default: return 1f;
            }
        }

        public Result Fire()
        {
            var best = new Dictionary<HealthComponent, HitPoint>();
            var attackerHealth = attacker ? attacker.GetComponent<HealthComponent>() : null;
            // Every registered hurt box is tested by its collider's closest point, unlike RoR2,
            // which gathers candidates with a physics sphere query on the hurt-box layer.
            foreach (var hurtBox in HurtBox.readOnlyHurtBoxesList)
            {
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.isActiveAndEnabled) continue;
                var health = hurtBox.healthComponent;
                bool self = health == attackerHealth;
                if (self && attackerFiltering != AttackerFiltering.AlwaysHitSelf && attackerFiltering != AttackerFiltering.AlwaysHit) continue;
                if (!self && !FriendlyFireManager.ShouldSplashHitProceed(health, teamIndex)) continue;
                var collider = hurtBox.collider;
                Vector3 point = collider ? collider.ClosestPoint(position) : hurtBox.transform.position;
                float distanceSqr = (point - position).sqrMagnitude;
                if (distanceSqr > radius * radius) continue;
                if (best.TryGetValue(health, out var existing) && existing.distanceSqr <= distanceSqr) continue;
                Vector3 normal = point - position;
                best[health] = new HitPoint { hurtBox = hurtBox, hitPosition = point, hitNormal = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.up, distanceSqr = distanceSqr };
            }
            var hits = new List<HitPoint>(best.Values);
            var gem = GlobalEventManager.EnsureInstance();
            foreach (var hit in hits)
            {
                var health = hit.hurtBox.healthComponent;
                if (!health) continue;
                float falloff = Falloff(Mathf.Sqrt(hit.distanceSqr));
                var damageInfo = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, position = hit.hitPosition,
                    force = hit.hitNormal * baseForce * falloff + bonusForce, procChainMask = procChainMask, procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex, damageType = damageType, canRejectForce = canRejectForce, inflictedHurtbox = hit.hurtBox,
                };
                damageInfo.damageType.damageTypeExtended |= DamageTypeExtended.AOE;
                damageInfo.ModifyDamageInfo(hit.hurtBox.damageModifier);
                if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, hit.hitPosition, hit.hitNormal, true);
                var victim = health.gameObject;
                health.TakeDamage(damageInfo);
                gem.OnHitEnemy(damageInfo, victim);
                gem.OnHitAll(damageInfo, victim);
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }
}
