/*
 * Plays the form's landing. OnEnter holds the cinematic state, facing and swap rig, fires a flash
 * and a sound, then plays the form-end clip under invincibility, adding a cinematic camera track
 * when clip timing is known. FixedUpdate returns the authority to the main state once fixedAge
 * reaches that duration, or on the first tick when the clip is invalid. OnExit lets go of the
 * animation, camera, rig and invincibility before the base exit.
 */
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using UnityEngine;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// The landing at the end of the form: play the form-end clip with a flash, sound and
    /// camera track, then return to the main state.
    /// </summary>
    public class PhainonFormEnd : PhainonSkillState, ICinematicState
    {
        /// <summary>
        /// A raw enum value returned for the whole state by GetMinimumInterruptPriority, so no
        /// lower priority can end the landing early.
        /// </summary>
        internal const InterruptPriority Uninterruptible = (InterruptPriority)9;

        public static float fallbackDuration = 0.5f;
        internal static float CameraClearance = 0.25f;

        float duration;
        AnimRef anim;
        KhaslanaSwapController swap;
        CinematicCamera cinematicCamera;
        protected override bool HoldsGodMode => true;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                CinematicHold.Engage(gameObject, true);
                CinematicHold.FreezeFacing(characterDirection, GetType().Name);
            }

            swap = SwapController;

            if (swap)
            {
                swap.HoldRig(this, false);
            }

            DrawSword(false);

            if (characterBody)
            {
                // The flash is sized to three times the body radius.
                PhainonEffects.SpawnLocal(
                    PhainonEffects.transformFlash, "Form end flash",
                    characterBody.corePosition, Quaternion.identity,
                    characterBody.radius * 3f);
            }

            PhainonSounds.Play("Play_Phainon_FormEnd", gameObject);

            FormVisuals visuals = FormVisuals.Phainon;
            anim = visuals.formEnd;

            // With duration left at 0, the authority's first FixedUpdate goes straight back to
            // main.
            if (!anim.IsValid)
            {
                // Clipless: no landing gesture to play.
                duration = 0f;
                return;
            }

            ClipInfo timing = visuals.Timing(anim);
            // Without timing data, the landing lasts fallbackDuration (0.5 s) and gets no
            // cinematic camera.
            duration = timing != null ? timing.length : fallbackDuration;

            HoldInvincibility();
            PlayAnim(anim, duration, 0.1f);
            cinematicCamera = timing != null ? CinematicCamera.For(characterBody) : null;

            if (cinematicCamera)
            {
                CameraTracks.BuildFormEndFront();
                Animator modelAnimator = GetModelAnimator();
                if (!cinematicCamera.Play("form end", modelAnimator ? modelAnimator.transform : null,
                    0f, 1f, CameraClearance, new[] { "FormEndFront" }))
                {
                    // Cleared when Play fails, so OnExit does not stop a track that never started.
                    cinematicCamera = null;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            ReleaseHeld(anim, 0.1f);
            if (cinematicCamera)
            {
                cinematicCamera.Stop(
                    $"the landing ended at {fixedAge:0.###} s", -1f);
                cinematicCamera = null;
            }
            if (swap)
            {
                swap.ReleaseRig(this);
            }

            ReleaseInvincibility(CinematicGrace);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return Uninterruptible;
        }
    }
}
