using System.Collections.Generic;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.Net;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Khaslana
{
    /// <summary>
    /// Khaslana's primary, in two halves on the Weapon machine. The first (half 0, bloodthorn1) is a
    /// dashing thrust: toward the locked target, stopping short of it, at most Dash Range metres, or
    /// Fallback Dash metres along the aim without one. It chains into the second (half 1,
    /// bloodthorn2), a double slash whose window runs from the clip's first "hit" mark to its last,
    /// each enemy hit once. The second cut sets off a blast around the blade (BloodthornFx.BlastSwordPoint
    /// along it) that strikes the enemies in Blast Radius the slash did not hit; those are then kept
    /// out of the slash. The hits are the player's own (OverlapAttack from the authority); the first
    /// hit of the cast asks the server for 2 Scourge, the heal and a Scepter Charge (ScourgeNet,
    /// paired with the cast the server opened).
    /// </summary>
    public class BloodthornFerry : PhainonMeleeAttack
    {
        internal const int ScourgeGain = 2;
        internal const float FallbackThrustDuration = 0.5f;
        internal const float FallbackSlashDuration = 0.7f;
        internal const float FallbackDashEnd = 0.2f;
        // The blade point's stand-in when the model has no sword bones: this far ahead of the core.
        internal const float FallbackBladeReach = 2f;

        /// <summary>0 is the dashing thrust, 1 the double slash.</summary>
        public int half;
        /// <summary>Authority only: this cast has already asked for its Scourge.</summary>
        public bool granted;

        private DashMotion dash;
        private HurtBox target;
        private bool setFallImmunity;
        private float blastTime = float.NaN;
        private float chargeTime = float.NaN;
        private bool blasted;
        private bool charged;
        private int blastHits;

        public override void OnEnter()
        {
            FormVisuals visuals = Visuals;
            bool thrust = half == 0;
            hitboxName = visuals.bloodthornHitbox;
            anim = thrust ? visuals.bloodthorn1 : visuals.bloodthorn2;
            damageCoefficient = (thrust ? Config.bloodthornFirstDamage.Value : Config.bloodthornSecondDamage.Value) * EidolonSkillFactor;

            baseDuration = thrust ? FallbackThrustDuration : FallbackSlashDuration;
            attackStartTime = thrust ? 0.35f : 0.3f;
            attackEndTime = thrust ? 0.55f : 0.7f;
            earlyExitTime = 0.8f;
            ClipInfo clip = visuals.Timing(anim);
            bool timed = ApplyClipTiming(clip, "hit");
            float dashStart = 0f;
            float dashEnd = FallbackDashEnd;
            if (timed)
            {
                List<float> hits = clip.HitTimes("hit");
                float last = hits[hits.Count - 1];
                if (!thrust)
                {
                    // The window stays open from the first cut to just past the second.
                    attackEndTime = Mathf.Clamp01((last + HitTrail) / clip.length);
                    earlyExitTime = Mathf.Max(earlyExitTime, attackEndTime);
                    blastTime = last;
                }
                else
                {
                    float s = clip.HitTime("dash_start", float.NaN);
                    float e = clip.HitTime("dash_end", float.NaN);
                    dashStart = !float.IsNaN(s) && !float.IsNaN(e) && e >= s ? s : 0f;
                    dashEnd = !float.IsNaN(s) && !float.IsNaN(e) && e >= s ? e : hits[0];
                }
            }
            else if (!thrust)
            {
                blastTime = baseDuration * attackEndTime;
            }
            if (thrust)
            {
                // The thrust runs straight into the slash: no early exit, no step of its own.
                earlyExitTime = 1f;
                forwardStepSpeed = 0f;
            }
            else
            {
                forwardStepSpeed = 4f;
                chargeTime = Mathf.Max(0f, blastTime - BloodthornFx.ChargeLife);
            }
            hitStopDuration = 0.06f;
            hitStopOncePerSwing = true;
            hitHopVelocity = 0f;
            pushForce = 300f;
            snapToTarget = true;

            swingMuzzle = thrust ? visuals.slash1Muzzle : visuals.slash2Muzzle;
            swingEffectPrefab = PhainonEffects.khaslanaSwing ? PhainonEffects.khaslanaSwing : visuals.slashSwingEffect;
            hitEffectPrefab = PhainonEffects.khaslanaHit ? PhainonEffects.khaslanaHit : visuals.slashHitEffect;
            swingSound = visuals.slashSwingSound;
            hitSound = visuals.slashHitSound;
            swingCue = thrust ? PhainonSounds.Bloodthorn1 : PhainonSounds.Bloodthorn2;
            hitCue = PhainonSounds.bloodthornHitDef;

            base.OnEnter();

            if (!thrust)
            {
                return;
            }
            PhainonVoice.Skill(gameObject, VoiceCue.Bloodthorn);
            // The server's own view of the cast, which the owner's grant request pairs with.
            ScourgeNet.OpenCast(characterBody);
            setFallImmunity = DashMotion.BeginFallImmunity(characterBody);
            if (isAuthority)
            {
                PlanDash(clip, dashStart, dashEnd);
            }
        }

        private void PlanDash(ClipInfo clip, float dashStart, float dashEnd)
        {
            ClipMotion motion = clip != null ? clip.motion : null;
            target = snapTarget;
            float rate = clip != null && duration > 0f ? clip.length / duration : 1f;
            if (PhainonTracker.IsAlive(target))
            {
                Vector3 origin = DashOrigin(DashTargetMode.Foot);
                DashTargetMode mode = DashMotion.FootOrSurface(target, origin);
                dash = new DashMotion(motion, dashStart, dashEnd, target, Mathf.Max(0f, Config.bloodthornDashRange.Value),
                    origin, mode, true, rate);
            }
            else
            {
                Vector3 aim = GetAimRay().direction;
                aim.y = 0f;
                dash = new DashMotion(motion, dashStart, dashEnd, aim, Mathf.Max(0f, Config.bloodthornFallbackDash.Value), rate);
            }
        }

        public override void FixedUpdate()
        {
            float before = stopwatch;
            base.FixedUpdate();
            if (isAuthority && dash != null && characterMotor
                && dash.Tick(characterMotor, characterDirection, FootPosition, before, stopwatch))
            {
                MarkFacingOverride();
            }
            if (!charged && !float.IsNaN(chargeTime) && stopwatch >= chargeTime)
            {
                charged = true;
                if (isAuthority)
                {
                    BloodthornFx.SpawnCharge(BladePoint(), transform.rotation, BloodthornFx.ChargeScale);
                }
            }
            if (!blasted && !float.IsNaN(blastTime) && stopwatch >= blastTime)
            {
                Blast();
            }
        }

        // The point BlastSwordPoint of the way from the blade's base to its tip.
        private Vector3 BladePoint()
        {
            Transform bladeBase = FindModelChild("SwordBase");
            Transform tip = FindModelChild("SwordTip");
            if (bladeBase && tip)
            {
                return Vector3.Lerp(bladeBase.position, tip.position, BloodthornFx.BlastSwordPoint);
            }
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            return (characterBody ? characterBody.corePosition : transform.position) + forward * FallbackBladeReach;
        }

        private void Blast()
        {
            blasted = true;
            BloodthornFx.CasterFlash(characterBody);
            float radius = Config.bloodthornBlastRadius.Value;
            if (!isAuthority || radius <= 0f || !characterBody)
            {
                return;
            }
            Vector3 point = BladePoint();
            Quaternion facing = characterDirection ? Quaternion.LookRotation(characterDirection.forward) : transform.rotation;
            BloodthornFx.SpawnBlast(point, facing, radius);

            float damage = Config.bloodthornBlastDamage.Value * EidolonSkillFactor * damageStat;
            bool crit = SwingCrit;
            TeamIndex team = GetTeam();
            var boxes = new List<HurtBox>();
            new SphereSearch
            {
                origin = point,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            }.RefreshCandidates().FilterCandidatesByHurtBoxTeam(AttackUtil.EnemyTeams(team))
             .FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(boxes);

            var blastTargets = new List<HurtBox>();
            foreach (HurtBox box in boxes)
            {
                HealthComponent health = box ? box.healthComponent : null;
                CharacterBody body = health ? health.body : null;
                // An enemy takes the slash or the blast, never both.
                if (!body || !health.alive || body == characterBody || SwingHit(health)
                    || !AttackUtil.IsEnemy(team, body, body.teamComponent ? body.teamComponent.teamIndex : box.teamIndex))
                {
                    continue;
                }
                IgnoreInSwing(health);
                blastTargets.Add(box);
            }
            if (blastTargets.Count > 0)
            {
                DealBlast(blastTargets, point, damage, crit);
                blastHits = blastTargets.Count;
                RequestGrant();
            }
            Log.Trace($"Bloodthorn: blast at {point.ToString("F1")}, radius {radius:0.#} m, {blastHits} enemies for {damage:0}"
                      + $"{(crit ? " (crit)" : "")}, slash hit {HitCount}");
        }

        // On the host the hits are dealt straight away; a client's go through BlastAttack, the
        // game's own client-to-server path, one small burst on each target.
        private void DealBlast(List<HurtBox> targets, Vector3 point, float damage, bool crit)
        {
            DamageTypeCombo damageType = DamageTypeCombo.Generic;
            damageType.damageSource = GetSkillDamageSource();
            foreach (HurtBox box in targets)
            {
                if (NetworkServer.active)
                {
                    AttackUtil.TryTakeDamage(box.healthComponent, new DamageInfo
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damage = damage,
                        crit = crit,
                        position = box.transform.position,
                        force = (box.transform.position - point).normalized * pushForce,
                        procCoefficient = 0f,
                        damageColorIndex = DamageColorIndex.Default,
                        inflictedHurtbox = box,
                        damageType = damageType
                    }, nameof(BloodthornFerry));
                }
                else
                {
                    new BlastAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        position = box.transform.position,
                        radius = 0.5f,
                        baseDamage = damage,
                        crit = crit,
                        procCoefficient = 0f,
                        baseForce = pushForce,
                        falloffModel = BlastAttack.FalloffModel.None,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        damageType = damageType
                    }.Fire();
                }
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            RequestGrant();
        }

        // Once per cast, on its first hit (slash, thrust or blast).
        private void RequestGrant()
        {
            if (granted || !characterBody)
            {
                return;
            }
            granted = true;
            ScourgeNet.RequestGrant(characterBody, ScourgeGain, true);
        }

        protected override void OnSwingCompleteAuthority()
        {
            if (half == 0)
            {
                outer.SetNextState(new BloodthornFerry { half = 1, granted = granted, activatorSkillSlot = activatorSkillSlot });
                return;
            }
            base.OnSwingCompleteAuthority();
        }

        public override void OnExit()
        {
            // A slash cut before its second cut still sets off the blast.
            if (!blasted && !float.IsNaN(blastTime) && isAuthority)
            {
                Blast();
            }
            base.OnExit();
            DashMotion.EndFallImmunity(characterBody, setFallImmunity);
            setFallImmunity = false;
            if (isAuthority && half == 0)
            {
                Log.Trace($"Bloodthorn: thrust at {TargetName()}, "
                          + (dash != null ? $"dash {dash.Travelled:0.##} of {dash.Distance:0.##} m" : "no dash") + $", hit {HitCount}");
            }
        }

        private string TargetName() => Phainon.LetThereBeLight.TargetName(target);

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write((byte)half);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            half = reader.ReadByte();
        }
    }
}
