// Stand-in for RoR2 (absent here): GlobalEventManager, the game-wide hit, damage, death and interaction events.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance { get; private set; }
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onCharacterDeathServer;
        public static event Action<DamageDealtMessage> onClientDamageNotified;
        public static event Action<Interactor, IInteractable, GameObject> OnInteractionsGlobal;

        private void Awake() { if (!instance) instance = this; }
        private void OnDestroy() { if (instance == this) instance = null; }

        public static GlobalEventManager EnsureInstance()
        {
            if (!instance) instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
            return instance;
        }

        public static void ServerDamageDealt(DamageReport damageReport)
        {
            if (damageReport.victim)
                foreach (var receiver in damageReport.victim.GetComponents<IOnTakeDamageServerReceiver>())
                    receiver.OnTakeDamageServer(damageReport);
            onServerDamageDealt?.Invoke(damageReport);
        }

        public static void ClientDamageNotified(DamageDealtMessage damageDealtMessage) => onClientDamageNotified?.Invoke(damageDealtMessage);

        public void OnInteractionBegin(Interactor interactor, IInteractable interactable, GameObject interactableObject)
            => OnInteractionsGlobal?.Invoke(interactor, interactable, interactableObject);

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            if (damageInfo.procCoefficient == 0f || damageInfo.rejected || !NetworkServer.active || !damageInfo.attacker) return;
            ProcessHitEnemy(damageInfo, victim);
        }

        public void ProcessHitEnemy(DamageInfo damageInfo, GameObject victim)
            => On.RoR2.GlobalEventManager.Chain_ProcessHitEnemy((s, d, v) => s.ProcessHitEnemyBody(d, v))(this, damageInfo, victim);

        /// <summary>
        /// Only four damage-type flags take effect here; the game's ProcessHitEnemy also runs the
        /// attacker's on-hit item effects, which this stub leaves out.
        /// </summary>
        private void ProcessHitEnemyBody(DamageInfo damageInfo, GameObject victim)
        {
            var attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            var victimBody = victim ? victim.GetComponent<CharacterBody>() : null;
            if (!attackerBody || !victimBody) return;
            if ((damageInfo.damageType.damageType & DamageType.WeakOnHit) != 0) victimBody.AddTimedBuff(RoR2Content.Buffs.Weak, 6f * damageInfo.procCoefficient);
            if ((damageInfo.damageType.damageType & DamageType.CrippleOnHit) != 0) victimBody.AddTimedBuff(RoR2Content.Buffs.Cripple, 3f);
            if ((damageInfo.damageType.damageType & DamageType.SlowOnHit) != 0) victimBody.AddTimedBuff(RoR2Content.Buffs.Slow50, 2f);
            if ((damageInfo.damageType.damageType & DamageType.BleedOnHit) != 0)
            {
                var dot = new InflictDotInfo { victimObject = victim, attackerObject = damageInfo.attacker, dotIndex = DotController.DotIndex.Bleed, duration = 3f * damageInfo.procCoefficient, damageMultiplier = 1f };
                DotController.InflictDot(ref dot);
            }
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
            if (damageInfo.rejected || !damageInfo.attacker) return;
            OnHitAllProcess(damageInfo, hitObject);
        }

        public void OnHitAllProcess(DamageInfo damageInfo, GameObject hitObject)
            => On.RoR2.GlobalEventManager.Chain_OnHitAllProcess((s, d, h) => s.OnHitAllProcessBody(d, h))(this, damageInfo, hitObject);

        /// <summary>
        /// Only OnDamageDealt is called; the game's OnHitAllProcess also runs on-hit-all item
        /// effects such as area explosions.
        /// </summary>
        private void OnHitAllProcessBody(DamageInfo damageInfo, GameObject hitObject)
        {
            var attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
            if (attackerBody && damageInfo.procCoefficient != 0f) attackerBody.OnDamageDealt();
        }

        public void OnCharacterHitGroundServer(CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
            => On.RoR2.GlobalEventManager.Chain_OnCharacterHitGroundServer((s, b, h) => s.OnCharacterHitGroundServerBody(b, h))(this, characterBody, hitGroundInfo);

        private void OnCharacterHitGroundServerBody(CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            if (!characterBody || (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0 || characterBody.HasBuff(JunkContent.Buffs.IgnoreFallDamage)) return;
            float speed = -hitGroundInfo.velocity.y;
            if (speed <= 38f) return;
            var health = characterBody.healthComponent;
            if (!health) return;
            float fraction = Mathf.Clamp01((speed - 38f) / 23f);
            health.TakeDamage(new DamageInfo
            {
                attacker = null, inflictor = null, crit = false, damage = fraction * health.fullHealth * 0.6f, position = characterBody.footPosition,
                procCoefficient = 0f, damageType = DamageType.NonLethal | DamageType.FallDamage, damageColorIndex = DamageColorIndex.Default,
            });
        }

        /// <summary>
        /// The game's OnCharacterDeath also runs the attacker's on-kill item effects, which this
        /// stub leaves out; here only team experience and the two events follow a death.
        /// </summary>
        public void OnCharacterDeath(DamageReport damageReport)
        {
            if (!NetworkServer.active) return;
            var victimBody = damageReport.victimBody;
            if (victimBody && damageReport.attackerMaster && damageReport.victimMaster)
            {
                float level = victimBody.level;
                ulong experience = (ulong)Mathf.Max(0f, victimBody.maxHealth * 0.05f * (1f + level * 0.1f));
                if (damageReport.attackerTeamIndex != damageReport.victimTeamIndex)
                    TeamManager.instance.GiveTeamExperience(damageReport.attackerTeamIndex, experience);
            }
            onCharacterDeathServer?.Invoke(damageReport);
            onCharacterDeathGlobal?.Invoke(damageReport);
        }
    }
}
