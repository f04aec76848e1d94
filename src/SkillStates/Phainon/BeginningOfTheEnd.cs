using System.Collections.Generic;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Hooks;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// Special: a wind-up, one blast at the clip's hit mark, then recovery. The blast centre is the
    /// locked target, fixed when the skill starts; without one it hangs Fallback Height above him and
    /// as far ahead of his facing. Every enemy hurtbox within the radius of it (through walls) is hit
    /// once: small monsters are executed (a banished void death), every other enemy takes the
    /// damage. Cast armor holds through the wind-up; the gravity effect is compressed to end on the
    /// blast. The stock is paid by the skill def or SpecialHoldCheck, not here.
    /// </summary>
    public class BeginningOfTheEnd : PhainonSkillState
    {
        internal const float FallbackDuration = 1.2f;
        internal const float FallbackHitTime = 0.6f;
        internal const string WeaponEntry = "WeaponMesh";

        private AnimRef anim;
        private float duration;
        private float hitTime;
        private Vector3 centre;
        private bool centreSet;
        private string targetName = "none";
        private BotEBlackHole blackHole;

        /// <summary>True once the blast has gone off; before it the press is this machine's own wind-up.</summary>
        public bool HasCast { get; private set; }

        internal static float Radius => Mathf.Max(0.1f, Config.beginningOfTheEndRadius.Value);

        public override void OnEnter()
        {
            base.OnEnter();
            FormVisuals visuals = Visuals;
            anim = visuals.execute;
            ClipInfo clip = visuals.Timing(anim);
            if (clip != null)
            {
                duration = clip.length;
                hitTime = Mathf.Min(clip.HitTime("hit", duration * (FallbackHitTime / FallbackDuration)), duration);
            }
            else
            {
                duration = FallbackDuration;
                hitTime = FallbackHitTime;
            }

            DrawSword(true);
            HideWeaponIfClipSays(clip, WeaponEntry);
            HoldCastArmor();
            PlayAnim(anim, duration);
            PhainonSounds.Play(PhainonSounds.Execute, gameObject);
            PhainonVoice.Skill(gameObject, VoiceCue.BeginningOfTheEnd);

            // The authority picks the centre; the other copies read it from OnDeserialize.
            if (isAuthority)
            {
                PickCentre();
            }
            if (centreSet)
            {
                Vector3 toCentre = centre - (characterBody ? characterBody.corePosition : transform.position);
                if (characterBody)
                {
                    StartAimMode(new Ray(characterBody.corePosition, toCentre), duration, true);
                }
                toCentre.y = 0f;
                if (toCentre.sqrMagnitude > 0.0001f)
                {
                    SetFacingOverride(toCentre.normalized);
                }
                // The wind-up's gravity effect, timed to end on the blast.
                blackHole = BotEBlackHole.Spawn(PhainonSurvivor.beginningOfTheEndEffect, centre, Radius, hitTime);
            }
        }

        private void PickCentre()
        {
            HurtBox target = LockedTarget();
            if (PhainonTracker.IsAlive(target))
            {
                centre = target.transform.position;
                targetName = LetThereBeLight.TargetName(target);
            }
            else
            {
                // Diagonally up: the fallback height above him and as far ahead of his facing.
                float height = Mathf.Max(0f, Config.beginningOfTheEndFallbackHeight.Value);
                Vector3 forward = characterDirection ? characterDirection.forward : GetAimRay().direction;
                forward.y = 0f;
                forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
                Vector3 origin = characterBody ? characterBody.corePosition : transform.position;
                centre = origin + Vector3.up * height + forward * height;
                targetName = "none (fallback point)";
            }
            centreSet = true;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!HasCast && fixedAge >= hitTime)
            {
                Cast();
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Cast()
        {
            HasCast = true;
            ReleaseCastArmor();
            ClearFacingOverride();
            if (NetworkServer.active && centreSet)
            {
                FireServer();
            }
        }

        // Every enemy hurtbox entity inside the sphere, once each: an execute for the small ones, the
        // blast damage for the rest.
        private void FireServer()
        {
            if (!characterBody)
            {
                return;
            }
            float radius = Radius;
            TeamIndex team = GetTeam();
            var boxes = new List<HurtBox>();
            new SphereSearch
            {
                origin = centre,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            }.RefreshCandidates().FilterCandidatesByHurtBoxTeam(AttackUtil.EnemyTeams(team))
             .FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(boxes);

            float executeMax = AncientScepterCompat.HasScepter(characterBody.master)
                ? Config.beginningOfTheEndScepterExecuteMaxHealth.Value
                : Config.beginningOfTheEndExecuteMaxHealth.Value;
            float damage = Config.beginningOfTheEndDamage.Value * damageStat;
            bool crit = RollCrit();
            int executed = 0, struck = 0, refused = 0;
            foreach (HurtBox box in boxes)
            {
                HealthComponent health = box ? box.healthComponent : null;
                CharacterBody body = health ? health.body : null;
                if (!body || !health.alive || body == characterBody
                    || !AttackUtil.IsEnemy(team, body, body.teamComponent ? body.teamComponent.teamIndex : box.teamIndex))
                {
                    continue;
                }
                if (AttackUtil.RejectsDamage(body))
                {
                    refused++;
                    continue;
                }
                bool execute = Executable(body, executeMax);
                DamageTypeCombo damageType = execute
                    ? (DamageTypeCombo)(DamageType.VoidDeath | DamageType.BypassArmor | DamageType.BypassBlock | DamageType.BypassOneShotProtection)
                    : DamageTypeCombo.Generic;
                damageType.damageSource = GetSkillDamageSource();
                if (execute)
                {
                    BanishHooks.Mark(health);
                }
                AttackUtil.TryTakeDamage(health, new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = damage,
                    crit = crit,
                    position = box.transform.position,
                    force = Vector3.zero,
                    procCoefficient = 0f,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = box,
                    damageType = damageType
                }, nameof(BeginningOfTheEnd));
                if (execute && health.alive)
                {
                    // Immune to void death, or a death put off: no banish puff for it later.
                    BanishHooks.Unmark(health);
                    struck++;
                }
                else if (execute)
                {
                    executed++;
                }
                else
                {
                    struck++;
                }
            }
            if (executed > 0)
            {
                PhainonSounds.EmitServer(PhainonSounds.executeKillDef, gameObject);
            }
            Log.Info($"BotE: centre {centre.ToString("F1")} (target {targetName}), radius {radius:0.#} m: {executed} executed "
                     + $"(max base health {executeMax:0}), {struck} hit for {damage:0}{(crit ? " (crit)" : "")}"
                     + (refused > 0 ? $", {refused} refusing damage" : ""));
        }

        // Non-elite, non-boss, non-champion monsters of at most the given base (level 1) max
        // health; never players or umbras. 0 executes nothing.
        private static bool Executable(CharacterBody body, float maxBaseHealth)
        {
            if (maxBaseHealth <= 0f || body.isElite || body.isBoss || body.isChampion || body.isPlayerControlled)
            {
                return false;
            }
            if (body.inventory && body.inventory.GetItemCountEffective(RoR2Content.Items.InvadingDoppelganger) > 0)
            {
                return false;
            }
            return body.baseMaxHealth <= maxBaseHealth;
        }

        public override void OnExit()
        {
            // The server copy of a client's cast still blasts when the owner's state ended at or
            // just before the mark.
            if (!HasCast && centreSet && ServerCatchUp("Beginning of the End", hitTime,
                    IncomingIsMainState ? null : "cut by " + (IncomingState != null ? IncomingState.GetType().Name : "nothing")))
            {
                HasCast = true;
                FireServer();
            }
            // A wind-up cut short takes its gravity effect with it.
            if (!HasCast && blackHole)
            {
                Destroy(blackHole.gameObject);
            }
            ReleaseCastArmor();
            RestoreWeapon();
            // Cut short (a Stride in the recovery, a stun): the clip gives way at once.
            if (fixedAge < duration)
            {
                ReleaseIfShowing(anim, 0.1f);
            }
            base.OnExit();
        }

        /// <summary>
        /// Stride to Deliverance cuts the recovery short: a Beginning on the body's Weapon machine
        /// that has already blasted ends, so the dash plays at once.
        /// </summary>
        internal static void EndRecoveryForStride(GameObject body)
        {
            EntityStateMachine weapon = body ? EntityStateMachine.FindByCustomName(body, "Weapon") : null;
            if (weapon && weapon.state is BeginningOfTheEnd state && state.HasCast)
            {
                weapon.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The wind-up is not cancelled by ordinary skills; the recovery is.
            return HasCast ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(centreSet);
            writer.Write(centre);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            centreSet = reader.ReadBoolean();
            centre = reader.ReadVector3();
        }
    }
}
