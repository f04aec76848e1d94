using RoR2;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using UnityEngine;

namespace PhainonMod.SkillStates.Khaslana
{
    // Phase 1 of the press: wind-up, then a held ready stance with its own loop. An early release
    // (or a hold at the cap) goes straight to the slam, whatever the stance had reached.
    public class SoulscorchBrace : PhainonSkillState
    {
        /// <summary>Playback speed of the ready clip.</summary>
        internal static float EntrySpeed = 2f;

        /// <summary>Guard time handed to the brace on release.</summary>
        internal const float SlamGuardSeconds = 2f;

        /// <summary>Crossfade from the ready clip into the loop, and out of either on a cancel.</summary>
        internal const float LoopFade = 0.1f;

        /// <summary>Extra delay before a non-authority instance arms.</summary>
        internal const float RemoteArmMargin = 0.25f;

        private KhaslanaBrace brace;
        private EntityStateMachine formMachine;
        private float maxHold;
        private float armDelay;
        private bool armed;
        private bool noLongerKhaslana;

        // The ready stance: its wind-up clip, then its loop until the slam.
        private AnimRef readyRef;
        private AnimRef loopRef;
        private float loopLength;
        private float readyEnd;
        private bool loopStarted;

        public override void OnEnter()
        {
            base.OnEnter();
            // Negative config values are raised to 0. A maxHold of 0 hands over to the slam on the
            // first authority tick.
            maxHold = Mathf.Max(0f, Config.soulscorchBraceMaxHold.Value);
            armDelay = Mathf.Max(0f, Config.soulscorchBraceArmDelay.Value);
            brace = characterBody ? KhaslanaBrace.Find(characterBody) : null;
            formMachine = EntityStateMachine.FindByCustomName(gameObject, "Form");
            if (brace) brace.BeginPress(maxHold);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
            {
                // Checked before the release test, so losing the form goes back to main instead of
                // slamming.
                if (characterBody && !IsKhaslana)
                {
                    noLongerKhaslana = true;
                    Log.Info($"Brace: cut after {fixedAge:0.00} s (no longer Khaslana)");
                    outer.SetNextStateToMain();
                    return;
                }
                // Release, the hold cap, a missing body or an AI controller all hand over to the
                // slam.
                if (!IsKeyDownAuthority() || fixedAge >= maxHold || !characterBody || !characterBody.isPlayerControlled)
                {
                    HandOver("");
                    return;
                }
                if (FormEnding())
                {
                    HandOver(" (form ending)");
                    return;
                }
            }
            // Non-authority instances arm 0.25 s later than the authority.
            if (!armed && fixedAge >= armDelay + (isAuthority ? 0f : RemoteArmMargin))
            {
                armed = true;
                if (brace) brace.Arm();
                OnArmed();
            }
            // The loop starts once, after arming and after the ready clip's scaled length has run
            // out.
            if (armed && !loopStarted && readyRef.IsValid && fixedAge >= readyEnd)
            {
                loopStarted = true;
                // A slam already running owns the rig.
                if (loopRef.IsValid && loopLength > 0f && !FinalHitRunning()) PlayAnim(loopRef, loopLength, LoopFade);
            }
        }

        // The charge cue and line, then the ready clip with its looped stance after it.
        private void OnArmed()
        {
            PlayLongCue("Play_Phainon_BraceStart", float.PositiveInfinity);
            PhainonVoice.Skill(gameObject, VoiceCue.BraceTaunt);

            FormVisuals v = Visuals;
            ClipInfo r = v.braceReady.IsValid ? v.Timing(v.braceReady) : null;
            // With no usable ready clip, or while the final hit runs, readyRef stays invalid and
            // neither clip is played.
            if (r == null || r.length <= 0f || FinalHitRunning()) return;
            readyRef = v.braceReady;
            loopRef = v.braceLoop;
            ClipInfo l = loopRef.IsValid ? v.Timing(loopRef) : null;
            loopLength = l != null ? l.length : 0f;
            // For example, a 1.2 s clip at EntrySpeed 2 takes 0.6 s. The divisor is kept at 0.01
            // or more.
            float readyDuration = r.length / Mathf.Max(0.01f, EntrySpeed);
            readyEnd = fixedAge + readyDuration;
            PlayAnim(readyRef, readyDuration, 0.05f);
        }

        private bool FinalHitRunning()
        {
            var fm = EntityStateMachine.FindByCustomName(gameObject, "Form");
            return fm && fm.state is KhaslanaFinalHit;
        }

        // True once the form's final hit is waiting, running, or queued.
        private bool FormEnding()
        {
            if (!formMachine) return false;
            EntityState current = formMachine.state;
            EntityState next = formMachine.nextState;
            return current is KhaslanaFinalHitWait || current is KhaslanaFinalHit
                   || next is KhaslanaFinalHitWait || next is KhaslanaFinalHit;
        }

        private void HandOver(string why)
        {
            Log.Info(armed ? $"Brace: held {fixedAge:0.00} s -> slam{why}" : $"Brace: tap ({fixedAge:0.00} s) -> slam{why}");
            // A release before arming reaches the slam with fromBrace false.
            outer.SetNextState(new SoulscorchEdict { activatorSkillSlot = activatorSkillSlot, fromBrace = armed });
        }

        public override void OnExit()
        {
            EntityState nextState = IncomingState;
            bool handedOverToEdict = nextState is SoulscorchEdict;
            bool armedSlam = handedOverToEdict && ((SoulscorchEdict)nextState).fromBrace;

            // The brace is released on every exit, told whether the slam follows and whether it
            // was armed.
            if (brace) brace.Release(handedOverToEdict, armedSlam, SlamGuardSeconds);

            // Cuts that lose the form were already logged in FixedUpdate.
            if (isAuthority && !handedOverToEdict && !noLongerKhaslana)
            {
                Log.Info($"Brace: cut after {fixedAge:0.00} s by {(nextState != null ? nextState.GetType().Name : "none")}");
            }
            if (!handedOverToEdict)
            {
                // Cancelled, cut, or no longer Khaslana: reset whatever stance owns the grip.
                if (loopStarted) ReleaseIfShowing(loopRef, LoopFade);
                // The ready clip is released even if the loop never started.
                ReleaseIfShowing(readyRef, LoopFade);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The wind-up stays cancellable; once the stance is up it holds out until released.
            return armed ? (InterruptPriority)8 : InterruptPriority.PrioritySkill;
        }
    }
}
