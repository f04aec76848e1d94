/*
 * Runs the primary sweep as a melee state. OnEnter reads the sweep clip's marks to set the swing
 * timing and a dash window, scales both for the doubled playback rate, and hands the tuned fields
 * to the base state. On the authority, a DashMotion is built toward the locked target, and
 * FixedUpdate ticks it across each step's stopwatch window while UpdateFacing stands aside during
 * the dash. The server grants Coreflame once at cast. OnExit releases the armor and fall immunity
 * taken at enter, then logs how far the dash went.
 */
using EntityStates;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// Primary: a clip-timed sweep. Grants Coreflame at cast, dashes to the locked target
    /// between the clip's dash marks, then strikes at the clip's hit mark.
    /// </summary>
    public class LetThereBeLight : PhainonMeleeAttack
    {
        internal const float FallbackDuration = 0.8f;
        internal const float FallbackAttackStart = 0.45f;
        internal const float FallbackAttackEnd = 0.6f;
        internal const float FallbackEarlyExit = 0.75f;
        internal const float FallbackDashEnd = 0.25f;
        /// <summary>
        /// Multiplies the configured max range; for example, a setting of 10 gives a 15 m dash cap.
        /// </summary>
        internal const float MaxDashRangeFactor = 1.5f; // never dash past this much reach

        /// <summary>
        /// Playback speed factor: it divides baseDuration and the dash start, and it is passed on
        /// to DashMotion.
        /// </summary>
        internal const float Rate = 2f;

        DashMotion dash;
        HurtBox target;
        string targetName = "none";
        bool setFallImmunity;
        float dashStartTime;
        bool dashEffectDone;

        /// <summary>
        /// Clamps the config to zero or more, so a negative setting such as -3 grants nothing
        /// instead of draining Coreflame.
        /// </summary>
        internal static int CoreflameGain => Mathf.Max(0, Config.letThereBeLightCoreflame.Value);

        public override void OnEnter()
        {
            FormVisuals visuals = Visuals;

            // Clip-driven swing. dash_start -> dash_end is the dash; hit is the strike.
            hitboxName = visuals.sweepHitbox;
            damageCoefficient = Config.letThereBeLightDamage.Value;
            AnimRef sweepAnim = visuals.sweep;
            sweepAnim.movingLayers = null;
            anim = sweepAnim;

            // Fallbacks: 0.8 s timing, dashing over the first 0.25 s.
            baseDuration = FallbackDuration;
            attackStartTime = FallbackAttackStart;
            attackEndTime = FallbackAttackEnd;
            earlyExitTime = FallbackEarlyExit;

            float dashStart = 0f;
            float dashEnd = FallbackDashEnd;
            ClipMotion sweepMotion = null;
            ClipInfo sweepClip = visuals.Timing(anim);

            // Dash marks are read only when the clip's timing applies with a "hit" mark. Otherwise
            // the fallback window from 0 to FallbackDashEnd stays, and sweepMotion stays null.
            if (ApplyClipTiming(sweepClip, "hit"))
            {
                float clipDashStart = sweepClip.HitTime("dash_start", float.NaN);
                float clipDashEnd = sweepClip.HitTime("dash_end", float.NaN);

                // Both marks must exist and be in order. A reversed pair, such as start 0.4 and
                // end 0.2, drops to the 0-to-hit window below.
                if (!float.IsNaN(clipDashStart) && !float.IsNaN(clipDashEnd)
                    && clipDashEnd >= clipDashStart)
                {
                    dashStart = clipDashStart;
                    dashEnd = clipDashEnd;
                }
                else
                {
                    // Absent marks: dash from 0 up to the hit and say so.
                    dashStart = 0f;
                    // Uses the clip length when the hit mark itself is missing.
                    dashEnd = sweepClip.HitTime("hit", sweepClip.length);
                    Log.Warning($"{nameof(LetThereBeLight)}: clip {sweepClip.name} has no "
                        + $"dash_start/dash_end marks; dashing 0-{dashEnd:0.###} s");
                }

                sweepMotion = sweepClip.motion;
            }

            // The swing plays at 2× speed: the duration and the dash start scale with it.
            baseDuration /= Rate;
            // dashStartTime is in stopwatch seconds. A dash_start mark at 0.3 s in the clip
            // becomes 0.15 s here, and a start of 0 fires the dash effect on the first tick.
            dashStartTime = dashStart / Rate;
            hitStopDuration = HitTrail;
            hitHopVelocity = 0f;
            forwardStepSpeed = 0f;
            pushForce = 300f;
            // Forward stepping and snapping are zeroed, so the only travel this state adds comes
            // from the DashMotion built below.
            snapToTarget = false;

            swingMuzzle = visuals.slash1Muzzle;
            swingEffectPrefab = visuals.slashSwingEffect;
            ribbonMaterial = visuals.slashRibbon ? PhainonEffects.slashRibbon : null;
            hitEffectPrefab = visuals.slashHitEffect;
            swingSound = visuals.slashSwingSound;
            hitSound = visuals.slashHitSound;
            swingCue = "Play_Phainon_Light";
            hitCue = PhainonSounds.lightHitDef;

            // Every field above is set before the base state enters, so it starts with this
            // skill's values.
            base.OnEnter();

            PhainonVoice.Skill(gameObject, VoiceCue.LetThereBeLight);

            HoldCastArmor(); // super-armor through the cast

            // Explicit fall immunity for the dash; released in OnExit.
            setFallImmunity = DashMotion.BeginFallImmunity(characterBody);

            // Coreflame is granted at cast, server-side.
            if (NetworkServer.active && characterBody && PhainonMasterState.IsPlayerMaster(characterBody.master))
            {
                // Only the server grants Coreflame, and only to player masters; other masters get
                // none.
                PhainonMasterState.GainCoreflame(characterBody.master, CoreflameGain);
            }

            if (isAuthority)
            {
                // Target lock and dash are authority-only. Remote copies keep dash null and log
                // nothing.
                target = LockedTarget();
                targetName = TargetName(target);

                if (target)
                {
                    Vector3 origin = DashOrigin(DashTargetMode.Foot);
                    DashTargetMode mode = DashMotion.FootOrSurface(target, origin);
                    float range = MaxDashRangeFactor * Config.letThereBeLightMaxRange.Value;

                    // Gets the unscaled clip times along with Rate. sweepMotion is null when the
                    // clip timing did not apply.
                    dash = new DashMotion(
                        sweepMotion,
                        dashStart,
                        dashEnd,
                        target,
                        range,
                        origin,
                        mode,
                        true,
                        Rate
                    );

                    if (TryRayToTarget(target, out Ray aim))
                    {
                        // Aims for one second past the swing's duration, so the body keeps looking
                        // at the target to the end.
                        StartAimMode(aim, duration + 1f, true);
                    }
                }
            }
        }

        public override void FixedUpdate()
        {
            // Gate on the previous tick's clock (stopwatch is still last tick's here).
            float sweepTime = stopwatch;

            base.FixedUpdate();

            // sweepTime and the advanced stopwatch bound this tick's window for the dash. When
            // Tick returns true, the facing override is marked so later facing keeps the dash
            // heading.
            if (isAuthority && dash != null && characterMotor && dash.Tick(characterMotor, characterDirection, FootPosition, sweepTime, stopwatch))
            {
                MarkFacingOverride(); // the landing swing keeps aiming along the dash
            }

            // Not gated on authority, and fires only once. With no target, dash is null, so the
            // effect gets a null dash and the default mode.
            if (!dashEffectDone && stopwatch >= dashStartTime)
            {
                dashEffectDone = true;
                SpawnDashEffect(PhainonEffects.dash, dash, dash != null ? dash.Mode : default(DashTargetMode), "LTBL dash effect");
            }
        }

        protected override void OnSwingStarted()
        {
            // The sweep flash needs both a muzzle name and a registered effect; if either is
            // missing, it is skipped.
            if (!string.IsNullOrEmpty(swingMuzzle)
                && EffectCheck.IsRegistered(PhainonEffects.sweep, "LTBL sweep effect"))
            {
                EffectManager.SimpleMuzzleFlash(PhainonEffects.sweep, gameObject, swingMuzzle, false);
            }
        }

        protected override void UpdateFacing()
        {
            // Looking one fixed step ahead makes facing stand down on the tick just before the
            // dash begins, so the dash's heading is not overwritten as it starts.
            bool blocking = dash != null
                            && stopwatch + Time.fixedDeltaTime >= dash.dashStart
                            && stopwatch <= dash.dashEnd;

            // Facing yields to the dash only while it is ticking.
            if (blocking)
            {
                return;
            }

            // With no ray to the target, which includes every non-authority instance, the override
            // is cleared instead.
            if (isAuthority && TryRayToTarget(target, out Ray aim))
            {
                SetFacingOverride(aim.direction);
                StartAimMode(aim, 0.5f, true);
            }
            else
            {
                // No valid target this refresh: the cast faces the camera ray.
                ClearFacingOverride();
                StartAimMode(0.5f, false);
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Until earlyExitTime of the duration has passed, only PrioritySkill or higher can
            // interrupt. For example, a 0.4 s duration with 0.75 blocks lesser interrupts for the
            // first 0.3 s. A duration of zero or less also keeps the stricter priority.
            return duration <= 0f || stopwatch < duration * earlyExitTime
                ? InterruptPriority.PrioritySkill
                : base.GetMinimumInterruptPriority();
        }

        public override void OnExit()
        {
            base.OnExit();
            ReleaseCastArmor();
            // Runs on every instance. The flag returned by BeginFallImmunity is handed back, then
            // cleared.
            DashMotion.EndFallImmunity(characterBody, setFallImmunity);
            setFallImmunity = false;

            // Only the authority holds target and dash data, so only it logs.
            if (!isAuthority)
            {
                return;
            }

            Vector3 foot = FootPosition;

            string distances = dash != null
                ? $"start {dash.StartDistance:0.##} m, dash {dash.Distance:0.##} m cap / {dash.Travelled:0.##} m done, "
                  + $"ended {dash.DistanceToTarget(foot):0.##} m from target"
                : "no dash (no target at enter), swept in place";

            Log.Info($"LTBL: target {targetName} {distances}, sweep hit {HitCount}"
                     + (dash != null ? $" [{dash}]" : ""));
        }

        /// <summary>
        /// Returns the body's name, or the health component's name when there is no body, and
        /// "none" when the hurtbox or its health component is missing.
        /// </summary>
        internal static string TargetName(HurtBox hurtBox)
        {
            if (!hurtBox || !hurtBox.healthComponent)
            {
                return "none";
            }

            CharacterBody body = hurtBox.healthComponent.body;
            return body ? body.name : hurtBox.healthComponent.name;
        }
    }
}
