// Stand-in for RoR2 (absent here): BulletAttack, a hitscan attack along aimVector from origin that hits enemy hurt boxes within its radius of the line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public Vector3 surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public float damageModifier;
            public bool isSniperHit;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate bool FilterCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector = Vector3.forward;
        public float maxDistance = 200f;
        public float radius;
        public float damage = 1f;
        public float force;
        public bool isCrit;
        public bool stopperMask = true;
        public bool smartCollision;
        public uint bulletCount = 1;
        public float minSpread, maxSpread;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public DamageTypeCombo damageType = DamageTypeCombo.Generic;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public GameObject hitEffectPrefab;
        public GameObject tracerEffectPrefab;
        public string muzzleName = "";
        public HitCallback hitCallback;
        public FilterCallback filterCallback;
        public bool hitsThroughEnemies;

        public BulletAttack() { hitCallback = DefaultHitCallback; filterCallback = DefaultFilterCallback; }

        public void Fire()
        {
            Vector3 direction = aimVector.sqrMagnitude > 0f ? aimVector.normalized : Vector3.forward;
            var hits = new List<BulletHit>();
            var seen = new HashSet<HealthComponent>();
            foreach (var hurtBox in HurtBox.readOnlyHurtBoxesList)
            {
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.isActiveAndEnabled || seen.Contains(hurtBox.healthComponent)) continue;
                Vector3 center = hurtBox.center;
                float along = Vector3.Dot(center - origin, direction);
                if (along < 0f || along > maxDistance) continue;
                Vector3 closest = origin + direction * along;
                var collider = hurtBox.collider;
                float reach = radius + (collider ? collider.bounds.extents.magnitude * 0.5f : 0.5f);
                if ((center - closest).sqrMagnitude > reach * reach) continue;
                var hit = new BulletHit
                {
                    direction = direction, point = closest, surfaceNormal = -direction, distance = along, collider = collider,
                    hitHurtBox = hurtBox, entityObject = hurtBox.healthComponent.gameObject, damageModifier = 1f, isSniperHit = hurtBox.isSniperTarget,
                };
                if (filterCallback != null && !filterCallback(this, ref hit)) continue;
                seen.Add(hurtBox.healthComponent);
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
            {
                var h = hit;
                if (hitCallback != null && !hitCallback(this, ref h)) break;
                if (!hitsThroughEnemies) break;
            }
        }

        public float CalcFalloffFactor(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.DefaultBullet: return 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, distance)) * 0.5f;
                case FalloffModel.Buckshot: return 0.25f + Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, distance)) * 0.75f;
                default: return 1f;
            }
        }

        public bool DefaultFilterCallback(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            var health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (!health) return false;
            if (owner && health.gameObject == owner) return false;
            return FriendlyFireManager.ShouldDirectHitProceed(health, TeamComponent.GetObjectTeam(owner));
        }

        public bool DefaultHitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            var health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (!health) return false;
            float falloff = CalcFalloffFactor(hitInfo.distance);
            var damageInfo = new DamageInfo
            {
                attacker = owner, inflictor = weapon, damage = damage * falloff * hitInfo.damageModifier, crit = isCrit, position = hitInfo.point,
                force = hitInfo.direction * force * falloff, procChainMask = procChainMask, procCoefficient = procCoefficient,
                damageType = damageType, damageColorIndex = damageColorIndex, inflictedHurtbox = hitInfo.hitHurtBox,
            };
            damageInfo.ModifyDamageInfo(hitInfo.hitHurtBox.damageModifier);
            if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, hitInfo.point, hitInfo.surfaceNormal, true);
            var victim = health.gameObject;
            health.TakeDamage(damageInfo);
            var gem = GlobalEventManager.EnsureInstance();
            gem.OnHitEnemy(damageInfo, victim);
            gem.OnHitAll(damageInfo, victim);
            return hitsThroughEnemies;
        }
    }
}
