// Stand-in for RoR2 (absent here): HealthComponent, a body's health, shield and barrier, damage intake, healing and death.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class HealthComponent : NetworkBehaviour
    {
        public struct ItemCounts
        {
            public int adaptiveArmor;
            public int armorPlate;
            public int barrierOnOverHeal;
            public int increaseHealing;
            public int tonicAffliction;
            public int healthDecay;
            public ItemCounts(Inventory inventory)
            {
                adaptiveArmor = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.AdaptiveArmor) : 0;
                armorPlate = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.ArmorPlate) : 0;
                barrierOnOverHeal = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.BarrierOnOverHeal) : 0;
                increaseHealing = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.IncreaseHealing) : 0;
                tonicAffliction = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.TonicAffliction) : 0;
                healthDecay = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.HealthDecay) : 0;
            }
        }

        public struct HealthBarValues
        {
            public bool hasInfusion, hasVoidShields, isVoid, isBoss, isElite;
            public float cullFraction, healthFraction, shieldFraction, barrierFraction, magneticFraction, curseFraction,
                ospFraction, regainableHealthFraction;
            public int healthDisplayValue, maxHealthDisplayValue;
        }

        public static event Action<HealthComponent, float, ProcChainMask> onCharacterHealServer;

        public float health;
        public float shield;
        public float barrier;
        public bool godMode;
        public float adaptiveArmorValue;
        public float regainableHealth;
        public ItemCounts itemCounts;
        public bool wasAlive = true;
        public GameObject lastHitAttacker { get; private set; }
        public float lastHitTime { get; private set; } = float.NegativeInfinity;
        public float lastHealTime { get; private set; } = float.NegativeInfinity;
        public DamageTypeCombo killingDamageType { get; private set; }
        public CharacterBody body { get; private set; }
        private bool filled;

        public float Networkhealth { get => health; set => health = value; }
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => body ? body.maxBarrier : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool isHealthLow => fullCombinedHealth > 0f && (health + shield) / fullCombinedHealth <= 0.25f;

        private void Awake() { body = GetComponent<CharacterBody>(); }

        internal void StandInFill()
        {
            if (filled) return;
            filled = true;
            health = fullHealth;
            shield = fullShield;
        }

        internal void StandInStatsChanged(float oldMaxHealth, float oldMaxShield)
        {
            if (!filled || !alive) return;
            if (fullHealth > oldMaxHealth) health += fullHealth - oldMaxHealth;
            health = Mathf.Min(health, fullHealth);
            if (fullShield > oldMaxShield) shield += fullShield - oldMaxShield;
            shield = Mathf.Min(shield, fullShield);
        }

        private void FixedUpdate() { if (NetworkServer.active) ServerFixedUpdate(); else if (filled && !alive && wasAlive) StartDeath(); }

        private void ServerFixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (alive && body)
            {
                if (body.regen > 0f && health < fullHealth) Heal(body.regen * dt, default, false);
                else if (body.regen < 0f) health = Mathf.Max(1f, health + body.regen * dt);
                if (barrier > 0f) barrier = Mathf.Max(0f, barrier - body.barrierDecayRate * dt);
                if (shield < fullShield && body.outOfDanger) shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * dt);
                if (adaptiveArmorValue > 0f) adaptiveArmorValue = Mathf.Max(0f, adaptiveArmorValue - 40f * dt);
            }
            if (filled && !alive && wasAlive) StartDeath();
        }

        public HealthBarValues GetHealthBarValues()
        {
            float curse = body ? 1f - 1f / body.cursePenalty : 0f;
            float scale = (1f - curse) / Mathf.Max(1f, fullCombinedHealth);
            // Infusion, void, cull, magnetic and one-shot-protection fields stay at their defaults
            // here; RoR2 fills them from the body's items and buffs.
            return new HealthBarValues
            {
                isBoss = body && body.isBoss,
                isElite = body && body.isElite,
                curseFraction = curse,
                healthFraction = Mathf.Clamp01(health * scale),
                shieldFraction = Mathf.Clamp01(shield * scale),
                barrierFraction = fullBarrier > 0f ? Mathf.Clamp01(barrier / fullBarrier) : 0f,
                regainableHealthFraction = Mathf.Clamp01(regainableHealth * scale),
                healthDisplayValue = Mathf.CeilToInt(combinedHealth),
                maxHealthDisplayValue = Mathf.CeilToInt(fullHealth + fullShield),
            };
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive || !NetworkServer.active) return;
            TakeDamageProcess(damageInfo);
        }

        public void TakeDamageProcess(DamageInfo damageInfo)
            => On.RoR2.HealthComponent.Chain_TakeDamageProcess((s, d) => s.TakeDamageProcessBody(d))(this, damageInfo);

        private void TakeDamageProcessBody(DamageInfo damageInfo)
        {
            if (!alive) return;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (godMode || (body && (body.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || body.HasBuff(RoR2Content.Buffs.Immune)
                || body.HasBuff(DLC2Content.Buffs.HiddenRejectAllDamage))))
                damageInfo.rejected = true;
            if (damageInfo.rejected) return;

            float damage = damageInfo.damage;
            // Crits always double damage here; RoR2 multiplies by the attacker body's crit
            // multiplier, which items can raise above 2.
            if (damageInfo.crit) damage *= 2f;
            bool bypassArmor = (damageInfo.damageType.damageType & DamageType.BypassArmor) != 0
                || (damageInfo.damageType.damageTypeExtended & DamageTypeExtended.ApplyAlwaysIgnoreArmor) != 0;
            if (!bypassArmor && body)
            {
                float armor = body.armor + adaptiveArmorValue;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            damage = Mathf.Max(0f, damage);
            // Adaptive armor is the only item applied here; RoR2's damage path also applies other
            // items, such as Repulsion Armor Plate's flat reduction, as well as one-shot
            // protection.
            if (itemCounts.adaptiveArmor > 0 && fullCombinedHealth > 0f)
                adaptiveArmorValue = Mathf.Min(adaptiveArmorValue + 30f * damage / fullCombinedHealth * 100f, 400f);

            float combinedBefore = combinedHealth;
            float remaining = damage;
            if (barrier > 0f) { float t = Mathf.Min(barrier, remaining); barrier -= t; remaining -= t; }
            if (shield > 0f && remaining > 0f) { float t = Mathf.Min(shield, remaining); shield -= t; remaining -= t; }
            if (remaining > 0f)
            {
                float newHealth = health - remaining;
                if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 || (body && (body.bodyFlags & CharacterBody.BodyFlags.Buddha) != 0))
                    newHealth = Mathf.Max(newHealth, 1f);
                health = Mathf.Max(0f, newHealth);
            }
            float dealt = combinedBefore - combinedHealth;

            lastHitAttacker = damageInfo.attacker;
            lastHitTime = Time.fixedTime;
            if (body) body.OnTakeDamageServer(null);
            if (attackerBody) attackerBody.OnDamageDealt();
            if (damageInfo.force != Vector3.zero && !(damageInfo.canRejectForce && body && (body.bodyFlags & CharacterBody.BodyFlags.IgnoreKnockback) != 0))
            {
                var motor = GetComponent<CharacterMotor>();
                if (motor) motor.ApplyForce(damageInfo.force, false, false);
            }

            var report = new DamageReport(damageInfo, this, dealt, combinedBefore) { hitLowHealth = isHealthLow };
            GlobalEventManager.ServerDamageDealt(report);
            var message = new DamageDealtMessage
            {
                victim = gameObject, attacker = damageInfo.attacker, damage = dealt, crit = damageInfo.crit, position = damageInfo.position,
                damageType = damageInfo.damageType, damageColorIndex = damageInfo.damageColorIndex, hitLowHealth = report.hitLowHealth,
            };
            GlobalEventManager.ClientDamageNotified(message);
            DamageNumberManager.instance.SpawnDamageNumber(message.damage, message.position, message.crit, TeamComponent.GetObjectTeam(gameObject), message.damageColorIndex);

            if (!alive && wasAlive)
            {
                killingDamageType = damageInfo.damageType;
                GlobalEventManager.EnsureInstance().OnCharacterDeath(report);
                if (attackerBody) attackerBody.OnKilledOtherServer(report);
                if (!alive && wasAlive) StartDeath();
            }
        }

        /// <summary>
        /// Heal ignores itemCounts here: RoR2 scales healing up with Rejuvenation Rack and turns
        /// overheal into barrier with Aegis, and neither happens in this stub.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f || !NetworkServer.active) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            float healed = health - before;
            if (nonRegen)
            {
                lastHealTime = Time.fixedTime;
                onCharacterHealServer?.Invoke(this, healed, procChainMask);
            }
            return healed;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask, true);
        public void ForceZeroHealth() { health = 0f; shield = 0f; barrier = 0f; }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
            => On.RoR2.HealthComponent.Chain_Suicide((s, k, i, d) => s.SuicideBody(k, i, d))(this, killerOverride, inflictorOverride, damageType);

        private void SuicideBody(GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageType)
        {
            if (!alive || !NetworkServer.active) return;
            float before = combinedHealth;
            var info = new DamageInfo
            {
                attacker = killerOverride, inflictor = inflictorOverride, damage = before, damageType = damageType,
                position = body ? body.corePosition : transform.position, procCoefficient = 0f,
            };
            ForceZeroHealth();
            killingDamageType = damageType;
            var report = new DamageReport(info, this, before, before);
            GlobalEventManager.EnsureInstance().OnCharacterDeath(report);
            if (report.attackerBody) report.attackerBody.OnKilledOtherServer(report);
            if (wasAlive) StartDeath();
        }

        public void StartDeath() => On.RoR2.HealthComponent.Chain_StartDeath(s => s.StartDeathBody())(this);

        private void StartDeathBody()
        {
            wasAlive = false;
            health = Mathf.Min(health, 0f);
            foreach (var life in GetComponents<ILifeBehavior>()) life.OnDeathStart();
            var death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            var master = body ? body.master : null;
            if (master) master.OnBodyDeath(body);
        }

        public void OnInventoryChanged() => On.RoR2.HealthComponent.Chain_OnInventoryChanged(s => s.OnInventoryChangedBody())(this);

        private void OnInventoryChangedBody()
        {
            itemCounts = new ItemCounts(body ? body.inventory : null);
        }
    }
}
