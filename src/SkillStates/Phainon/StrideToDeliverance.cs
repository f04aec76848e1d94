using EntityStates;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// Deliverance's Primary, body machine side: a dash along the aim ray. The surge follows
    /// the clip's own motion between its dash_start/dash_end marks (<see cref="DashMotion"/>),
    /// with the distance set by the configured Stride distance scaled by move speed. The foot
    /// effect is one burst at the feet (see <see cref="PhainonSkillState.SpawnDashEffect"/>).
    /// </summary>
    public class StrideToDeliverance : PhainonSkillState
    {
        private const DashTargetMode Mode = DashTargetMode.Foot;

        private PhainonMod.Visuals.AnimRef anim;
        private float duration;
        private float stopwatch;
        private DashMotion dash;
        private Vector3 direction;
        private bool setFallImmunity;
        private float dashStartTime;
        private bool dashEffectDone;
        private float speedScale = 1f;
        private float clipRate = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            HideWeapon("WeaponMesh");
            HoldInvincibilityIfPlayer();

            FormVisuals f = Visuals;
            anim = f.dash;
            ClipInfo c = f.Timing(anim);
            // The 0.05 s floor keeps the clipRate division finite when the config is 0 or
            // negative.
            duration = Mathf.Max(0.05f, Config.strideDuration.Value);
            bool reads = c != null && c.length > 0f;
            // Example: a 0.8 s clip in a 0.4 s Stride gives a clipRate of 2, so the clip plays at
            // double speed.
            clipRate = reads ? c.length / duration : 1f;

            // Surges ride the clip's own dash_start/dash_end marks: the clip plays at its
            // own rate (clipRate), so clip times divide back down into clock time.
            float surgeStart = 0f;
            float surgeEnd = reads ? c.length : duration;
            ClipMotion motion = null;
            if (reads)
            {
                // NaN stands for a missing mark, so a mark placed at 0 s still counts.
                float s = c.HitTime("dash_start", float.NaN);
                float e = c.HitTime("dash_end", float.NaN);
                // Marks that are missing or out of order fall back to the whole clip.
                if (!float.IsNaN(s) && !float.IsNaN(e) && e >= s)
                {
                    surgeStart = s;
                    surgeEnd = e;
                }
                else
                {
                    Log.Warning($"StrideToDeliverance: clip {c.name} has no dash_start/dash_end marks; dashing over the whole clip");
                }
                // The clip's own per-frame root motion; distance and direction scaling apply on top.
                motion = c.motion;
            }
            // Clip seconds to clock seconds: a dash_start at 0.2 s with a clipRate of 2 starts the
            // dash 0.1 s in.
            dashStartTime = surgeStart / clipRate;
            if (isAuthority)
            {
                // A Stride cuts the Beginning's recovery short
                BeginningOfTheEnd.EndRecoveryForStride(gameObject);
            }
            PlayAnim(anim, duration, 0.05f);
            PhainonSounds.Play("Play_Phainon_Stride", gameObject);
            if (characterBody)
            {
                characterBody.SetAimTimer(duration);
            }
            // The result is kept so that OnExit ends only an immunity this state began.
            setFallImmunity = DashMotion.BeginFallImmunity(characterBody);
            if (isAuthority)
            {
                // Direction and the DashMotion exist only on the authority; elsewhere dash stays
                // null.
                direction = GetAimRay().direction;
                speedScale = SpeedScale(characterBody, moveSpeedStat);
                dash = new DashMotion(motion, surgeStart, surgeEnd, direction, Config.strideDistance.Value * speedScale, clipRate);
            }
        }

        /// <summary>
        /// Ratio of the current move speed to the body's level-scaled base move speed
        /// (times the sprint multiplier while sprinting); 1 without a body or base speed.
        /// </summary>
        internal static float SpeedScale(CharacterBody body, float moveSpeed)
        {
            if (!body)
            {
                return 1f;
            }
            // Example: a base speed of 7 with a sprint multiplier of 1.45 gives 10.15, so a move
            // speed of 10.15 gives a scale of 1.
            float baseMove = body.baseMoveSpeed + body.levelMoveSpeed * Mathf.Max(0f, body.level - 1f);
            if (body.isSprinting && body.sprintingSpeedMultiplier > 0f)
            {
                baseMove *= body.sprintingSpeedMultiplier;
            }
            // A zero or negative base would divide by nothing, so it falls back to a scale of 1.
            return baseMove <= 0f ? 1f : Mathf.Max(0f, moveSpeed / baseMove);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The previous clock value lets Tick move the body over exactly this step's interval.
            float prev = stopwatch;
            stopwatch += Time.fixedDeltaTime;
            // Runs on every instance, once, when the clock reaches the surge start.
            if (!dashEffectDone && stopwatch >= dashStartTime)
            {
                dashEffectDone = true;
                SpawnDashEffect(PhainonEffects.dash, dash, Mode, "Stride dash effect");
            }
            if (!isAuthority)
            {
                return;
            }
            if (dash != null && characterMotor &&
                dash.Tick(characterMotor, characterDirection, DashOrigin(Mode), prev, stopwatch))
            {
                MarkFacingOverride();
            }
            if (stopwatch >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (isAuthority && characterMotor)
            {
                // Zeroing the velocity stops the surge from carrying on past the state's end.
                characterMotor.velocity = Vector3.zero;
            }
            DashMotion.EndFallImmunity(characterBody, setFallImmunity);
            setFallImmunity = false;
            ReleaseInvincibility(0f);
            ReleaseIfShowing(anim, 0.1f);
            if (isAuthority && dash != null)
            {
                Log.Info($"Stride: {dash.Distance:0.##} m planned ({Config.strideDistance.Value:0.##} m x{speedScale:0.###}, move speed " +
                    $"{moveSpeedStat:0.##}) along aim {direction.ToString("F2")} / {dash.Travelled:0.##} m done, " +
                    $"{stopwatch:0.###}/{duration:0.###} s (clip x{clipRate:0.##}) [{dash}]");
            }
            RestoreWeapon();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
