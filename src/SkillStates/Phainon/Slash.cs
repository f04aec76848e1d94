using EntityStates;
using PhainonMod.Components;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// One step of the primary combo. The step index comes from
    /// <see cref="PhainonBodyBehaviour.TakeSlashStep"/>: step 1 plays slash2, step 2 plays the
    /// chain variant of slash1 where the rig has one, and anything else plays slash1.
    ///
    /// Timing is read off the clips (<see cref="FormVisuals.Timing"/>), so re-cut rigs don't
    /// need code edits. The hit window opens a fixed time after the clip's own "hit" mark,
    /// and follow-up steps play at <see cref="ComboRate"/>.
    ///
    /// The clip plays full body, and is moved to its moving layers (upper body only) once the
    /// body starts moving or stays airborne, so a slash never cuts off the footsteps.
    /// </summary>
    public class Slash : PhainonMeleeAttack
    {
        /// <summary>Clip speed factor on the follow-up steps (opener plays at 100%).</summary>
        internal const float ComboRate = 0.8f;

        /// <summary>Seconds of clip from the opener's "hit" mark to the moment its window opens.</summary>
        internal const float OpenerContactAfterHit = 0.045f;

        /// <summary>Seconds of the chain clip from its hit mark to the window opening.</summary>
        internal const float ChainContactAfterHit = 0.0333f;

        /// <summary>The backhand's window opens the instant the hit mark is reached.</summary>
        internal const float BackhandContactAfterHit = 0f;

        /// <summary>
        /// Seconds the full body layer fades out over when the slash moves to the moving layers
        /// (<see cref="PhainonMeleeAttack.ReleaseIfShowing"/>).
        /// </summary>
        internal const float HandOverFade = 0.15f;

        /// <summary>
        /// Continuous time off the ground before a slash gives up its full body clip for the moving
        /// layers.
        /// </summary>
        internal const float AirborneHandOverDelay = 0.1f;

        /// <summary>1 or 2 for the follow-up steps; 0 is the opener.</summary>
        public int swingIndex = 0;

        private PhainonBodyBehaviour behaviour;

        /// <summary>Still on the full body clip, watching for movement or a fall.</summary>
        private bool onFullBody;
        private float airborneTime;

        public override void OnEnter()
        {
            behaviour = GetComponent<PhainonBodyBehaviour>();
            if (isAuthority && behaviour)
            {
                // Only the authority advances the combo; other instances keep the swingIndex
                // received in OnDeserialize, so every copy plays the same step.
                swingIndex = behaviour.TakeSlashStep();
            }
            FormVisuals f = Visuals;
            hitboxName = f.slashHitbox;
            damageCoefficient = Config.slashDamage.Value;

            bool second = swingIndex == 1;
            // Step 2 falls back to slash1 on a rig without a chain clip.
            anim = second ? f.slash2
                : (swingIndex == 2 && f.slash1Chain.IsValid) ? f.slash1Chain
                : f.slash1;
            // Fallback timing for when ApplyClipTiming cannot read the clip.
            baseDuration = 0.6f;
            attackStartTime = 0.25f;
            attackEndTime = 0.45f;
            earlyExitTime = 0.7f;

            // With clip timing available, the window opens a fixed time past the clip's hit mark.
            ClipInfo clip = f.Timing(anim);
            bool timed = ApplyClipTiming(clip, "hit");
            // The per-step pads apply only on rigs that have the chain clip.
            if (timed && f.slash1Chain.IsValid)
            {
                float startPad = second ? BackhandContactAfterHit
                    : swingIndex == 2 ? ChainContactAfterHit
                    : OpenerContactAfterHit;
                // Example: hit mark at 0.4 of a 0.9 s clip, opener pad 0.045 s, gives 0.4 + 0.05 =
                // 0.45. Mathf.Min keeps the window start from passing its end.
                attackStartTime = Mathf.Min(attackEndTime, hitFraction + startPad / clip.length);
            }

            // Follow-up steps play at the combo rate.
            if (timed && swingIndex != 0 && f.slash1Chain.IsValid)
            {
                // A longer duration plays the clip slower: 0.6 s becomes 0.75 s at a rate of 0.8.
                baseDuration /= ComboRate;
                if (second)
                {
                    // An early exit time of 1 gives the backhand no early exit before its end.
                    earlyExitTime = 1f;
                }
            }

            hitStopDuration = 0.1f;
            hitHopVelocity = 4f;
            forwardStepSpeed = 4f;
            pushForce = 300f;

            swingMuzzle = second ? f.slash2Muzzle : f.slash1Muzzle;
            swingEffectPrefab = f.slashSwingEffect;
            ribbonMaterial = f.slashRibbon ? PhainonEffects.slashRibbon : null;
            hitEffectPrefab = f.slashHitEffect;
            swingSound = f.slashSwingSound;
            hitSound = f.slashHitSound;
            swingCue = second ? "Play_Phainon_Slash2" : "Play_Phainon_Slash1";
            hitCue = second ? PhainonSounds.slash2HitDef : PhainonSounds.slash1HitDef;
            base.OnEnter();
            if (isAuthority)
            {
                // hitFraction equals itself unless it is NaN, so an unset hit mark logs the window
                // start instead.
                Log.Trace($"Slash: step {swingIndex} {anim} {duration:0.000} s (hit {duration * (hitFraction == hitFraction ? hitFraction : attackStartTime):0.000} s, " +
                    $"window {duration * attackStartTime:0.000}-{duration * attackEndTime:0.000} s){(onMovingLayers ? " moving" : "")}");
            }

            // Full body to begin with; once the body moves or stays airborne the clip moves to
            // its moving layers. A clip without moving layers stays full body.
            bool moving = anim.IsValid && anim.movingLayers != null && anim.movingLayers.Length > 0;
            // Only watched when the clip has moving layers and the slash did not already start on
            // them.
            onFullBody = moving && !onMovingLayers;
            if (moving && onMovingLayers)
            {
                // Arrived already moving; retire the full-body layers
                ReleaseIfShowing(f.slash1, HandOverFade);
                ReleaseIfShowing(f.slash2, HandOverFade);
                ReleaseIfShowing(f.slash1Chain, HandOverFade);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // There is nothing left to watch once the hand-over has happened or there is no
            // animator.
            if (!onFullBody || !animator)
            {
                return;
            }
            // Any grounded step resets the count, so only continuous air time counts. With 0.02 s
            // steps, the fifth airborne step reaches 0.1 s.
            airborneTime = animator.GetBool("isGrounded") ? 0f : airborneTime + Time.fixedDeltaTime;
            bool moving = animator.GetBool("isMoving");
            if (!moving && airborneTime < AirborneHandOverDelay)
            {
                return;
            }
            // Cleared before the hand-over so it runs at most once, even when it turns out to be a
            // no-op.
            onFullBody = false;
            HandOverToMovingLayers(moving ? "moving" : "airborne");
        }

        /// <summary>
        /// Play the moving variant of the same clip over each moving layer, at the position
        /// the full body layer is at, then retire the full body layer: the step keeps
        /// going from there instead of restarting at 0%. No-op if the full body clip isn't the
        /// state playing; the full body layer just plays out instead. <paramref name="reason"/>
        /// says whether the body moved or left the ground.
        /// </summary>
        private void HandOverToMovingLayers(string reason)
        {
            int layer = animator.GetLayerIndex(anim.layer);
            int hash = Animator.StringToHash(anim.state);
            // Fallback position from the state clock, used only when the full body layer is
            // missing.
            float t = duration > 0f ? stopwatch / duration : 0f;
            if (layer >= 0)
            {
                // During a cross-fade into the clip, the clip is the next state and the current
                // state is still the old one.
                AnimatorStateInfo now = animator.IsInTransition(layer) && animator.GetNextAnimatorStateInfo(layer).shortNameHash == hash
                    ? animator.GetNextAnimatorStateInfo(layer)
                    : animator.GetCurrentAnimatorStateInfo(layer);
                // onFullBody is already false, so the full body clip plays out and no second
                // attempt is made.
                if (now.shortNameHash != hash)
                {
                    return;
                }
                t = now.normalizedTime;
            }
            foreach (string l in anim.movingLayers)
            {
                int layerIndex = animator.GetLayerIndex(l);
                if (layerIndex >= 0)
                {
                    // Starting at the same normalized time keeps the step from restarting at 0%.
                    animator.Play(anim.state, layerIndex, t);
                }
            }
            ReleaseIfShowing(anim, HandOverFade);
            Log.Debug($"Slash: {anim.state} to {string.Join("+", anim.movingLayers)} at {stopwatch:0.00} s " +
                $"(normalized {t:0.00}, {reason})");
        }

        public override void OnExit()
        {
            base.OnExit();
            if (isAuthority && behaviour)
            {
                // Authority only, which pairs it with the TakeSlashStep call in OnEnter.
                behaviour.MarkSlashEnded();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written as a byte, which is enough for the index range 0 to 2.
            writer.Write((byte)swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadByte();
        }
    }
}
