/*
 * Base for this mod's skill states, tracking what each state instance has taken on the body so it
 * only undoes its own changes. The body-level changes are invincibility buffs with an optional
 * GodModeHold, cast armor, a facing override, a hidden weapon, a drawn sword and a long sound cue.
 * Each Hold or Set call records ownership, and the matching Release or Clear acts only when this
 * instance owns it. OnExit ends the facing override, a cut-short cue and a drawn sword. A restored
 * weapon is first offered to another state on the same body that still wants it hidden, and is
 * shown only if none takes it. ModifyNextState records the following state for ServerCatchUp and
 * the Incoming helpers, and the animation helpers wrap layer play and release.
 */
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.Visuals;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Base
{

    public abstract class PhainonSkillState : BaseSkillState
    {
        /// <summary>
        /// Set only on the server, and only once this instance has added both hidden buffs; it
        /// makes Hold idempotent and Release remove exactly those stacks.
        /// </summary>
        private bool ownsInvincibility;

        /// <summary>
        /// Config factor keyed on the EidolonMirror buff count, with a count of 0 when there is no
        /// body.
        /// </summary>
        protected float EidolonSkillFactor =>
            PhainonMod.Modules.Config.KhaslanaEidolonSkillFactor(characterBody
                ? characterBody.GetBuffCount(PhainonMod.Content.PhainonBuffs.EidolonMirror) : 0);

        protected void HoldInvincibility()
        {
            // Buffs are added on the server only, so a client copy never takes ownership here.
            if (NetworkServer.active && characterBody)
            {
                if (ownsInvincibility)
                    return;
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                characterBody.AddBuff(DLC2Content.Buffs.HiddenRejectAllDamage);
                // GodModeHold is joined only by subclasses that override HoldsGodMode to true.
                if (HoldsGodMode)
                    GodModeHold.Add(characterBody);
                ownsInvincibility = true;
            }
        }

        protected virtual bool HoldsGodMode => false;

        internal bool InFinalHitChain => HoldsGodMode;

        internal const float CinematicGrace = 1.5f;

        protected void HoldInvincibilityIfPlayer()
        {
            if (characterBody && PhainonMasterState.IsPlayerMaster(characterBody.master))
                HoldInvincibility();
        }

        protected void ReleaseInvincibility(float grace = 0f)
        {
            // Runs before the ownership check because a client copy never owns invincibility, so
            // only this path records the client-side grace for a god-mode state.
            if (!NetworkServer.active && HoldsGodMode && grace > 0f)
                PhainonMod.Hooks.DeathBackstop.NoteClientGrace(healthComponent, grace);
            if (!ownsInvincibility)
                return;
            ownsInvincibility = false;
            if (NetworkServer.active && characterBody)
            {
                // The timed buffs go on before the held stacks come off, so protection never drops
                // to zero stacks; e.g. grace 1.5 (CinematicGrace) keeps both buffs for 1.5 s. No
                // grace is given to a dead body or a machine being destroyed.
                if (grace > 0f && healthComponent && healthComponent.alive && !outer.destroying)
                {
                    characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, grace);
                    characterBody.AddTimedBuff(DLC2Content.Buffs.HiddenRejectAllDamage, grace);
                    if (HoldsGodMode)
                        GodModeHold.Extend(characterBody, grace);
                }
                // Removes one stack of each, the stacks HoldInvincibility added.
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
                characterBody.RemoveBuff(DLC2Content.Buffs.HiddenRejectAllDamage);
                if (HoldsGodMode)
                    GodModeHold.Remove(characterBody);
            }
        }

        
              /// <summary>
              /// The same ownership pattern as invincibility, for the single CastArmor stack.
              /// </summary>
              private bool ownsCastArmor;

              protected void HoldCastArmor()
              {
                  if (!NetworkServer.active || !characterBody || ownsCastArmor)
                      return;
                  characterBody.AddBuff(PhainonMod.Content.PhainonBuffs.CastArmor);
                  ownsCastArmor = true;
              }

              protected void ReleaseCastArmor()
              {
                  if (!ownsCastArmor)
                      return;
                  ownsCastArmor = false;
                  if (NetworkServer.active && characterBody)
                      characterBody.RemoveBuff(PhainonMod.Content.PhainonBuffs.CastArmor);
              }


        protected bool IsKhaslana => PhainonMod.Content.PhainonContent.IsKhaslana(characterBody);

        private KhaslanaSwapController swapController;
        /// <summary>
        /// The resolved flag also caches a null result, so GetComponent runs at most once per
        /// state.
        /// </summary>
        private bool swapControllerResolved;

        protected KhaslanaSwapController SwapController
        {
            get
            {
                if (!swapControllerResolved)
                {
                    swapControllerResolved = true;
                    swapController = GetComponent<KhaslanaSwapController>();
                }
                return swapController;
            }
        }

        private PhainonTracker tracker;
        private bool trackerResolved;

        protected PhainonTracker Tracker
        {
            get
            {
                if (!trackerResolved)
                {
                    trackerResolved = true;
                    tracker = GetComponent<PhainonTracker>();
                }
                return tracker;
            }
        }

        private bool ownsFacingOverride;

        protected void SetFacingOverride(Vector3 facing)
        {
            // Only the authority sets facing; ownership lets OnExit clear only an override this
            // state placed.
            if (!isAuthority || !characterDirection)
                return;
            FacingOverride.Set(characterDirection, facing);
            ownsFacingOverride = true;
        }

        /// <summary>
        /// Claims an override that was set by other means, so this state's exit clears it.
        /// </summary>
        protected void MarkFacingOverride()
        {
            ownsFacingOverride = true;
        }

        protected void ClearFacingOverride()
        {
            if (!ownsFacingOverride)
                return;
            ownsFacingOverride = false;
            FacingOverride.Clear(characterDirection);
        }

        public override void OnExit()
        {
            // The cue is checked against fixedAge before base.OnExit runs; the sword is released
            // and the reference dropped so a second exit does nothing.
            StopLongCueIfCut();
            ClearFacingOverride();
            if (drewSword)
                drewSword.Release();
            drewSword = null;
            base.OnExit();
        }

        private EntityState incomingState;

        internal const float ServerCatchUpMargin = 0.25f;


        protected EntityState IncomingState => incomingState;

        public override void ModifyNextState(EntityState nextState)
        {
            base.ModifyNextState(nextState);
            // Recorded for IncomingSkillDef, IncomingIsMainState and the next-state name in
            // ServerCatchUp's log.
            incomingState = nextState;
        }

        protected SkillDef IncomingSkillDef
        {
            get
            {
                // Null when the next state is not an ISkillState or has no activator slot.
                GenericSkill slot = (incomingState as ISkillState)?.activatorSkillSlot;
                return slot ? slot.skillDef : null;
            }
        }

        /// <summary>
        /// Compares exact types, so a subclass of the main state does not count.
        /// </summary>
        protected bool IncomingIsMainState => incomingState != null && incomingState.GetType() == outer.mainStateType.stateType;

       
        
    
        
        
        /// <summary>
        /// Only the server's copy of a state owned elsewhere can catch up, and only when cut at or
        /// after mark minus 0.25 s: with mark 2.0, a cut at 1.8 s qualifies and one at 1.7 s does
        /// not. A non-null refusal logs and still returns false.
        /// </summary>
        protected bool ServerCatchUp(string what, float mark, string refusal)
        {
            if (!NetworkServer.active || isAuthority || outer.destroying || !characterBody || !healthComponent
                || !healthComponent.alive || fixedAge < mark - ServerCatchUpMargin)
                return false;
            string next = incomingState != null ? incomingState.GetType().Name : "none";
            if (refusal != null)
            {
                Log.Info($"{what}: server copy cut at {fixedAge:0.###} s, mark {mark:0.###} s, next {next}: not caught up ({refusal}).");
                return false;
            }
            Log.Info($"{what}: caught up on the server copy at {fixedAge:0.###} s, mark {mark:0.###} s (the owner's state "
                + "ended first, next " + next + ").");
            return true;
        }






        internal const float LongCueEndTolerance = 0.25f;

        private uint longCueId;
        private float longCueEnd;

        protected void PlayLongCue(string cue, float plannedEnd)
        {
            longCueId = PhainonSounds.Play(cue, gameObject);
            // plannedEnd is in the state's fixedAge seconds, and StopLongCueIfCut compares it
            // against fixedAge.
            longCueEnd = plannedEnd;
        }

        private void StopLongCueIfCut()
        {
            if (longCueId == 0)
                return;
            // A cue is stopped only when the state ends more than 0.25 s early: with plannedEnd
            // 3.0, an exit at 2.8 s lets it finish and an exit at 2.0 s stops it.
            if (fixedAge < longCueEnd - LongCueEndTolerance)
                PhainonSounds.Stop(longCueId, 200);
            longCueId = 0;
        }

        protected Vector3 FootPosition
        {
            get
            {
                if (characterBody)
                    return characterBody.footPosition;
                // Without a body it falls back to the transform, then to the origin.
                return transform ? transform.position : Vector3.zero;
            }
        }

        internal Vector3 DashOrigin(DashTargetMode mode)
        {
            // A dash at a locked hurtbox measures from the body's core; other modes use the feet.
            if (mode == DashTargetMode.LockedHurtbox && characterBody)
                return characterBody.corePosition;
            return FootPosition;
        }

        private protected void SpawnDashEffect(GameObject prefab, DashMotion dash, DashTargetMode mode, string what)
        {
            // Non-authority copies, a missing dash, or a near-zero direction all fall back to the
            // aim ray.
            Vector3 direction = isAuthority && dash != null ? dash.DirectionFrom(DashOrigin(mode)) : Vector3.zero;
            if (direction.sqrMagnitude < 0.0001f)
                direction = GetAimRay().direction;
            PhainonEffects.SpawnDash(prefab, characterBody, direction, what);
        }

        // shows the chosen Khaslana model child, hides it otherwise.

        protected Transform SetModelChildActive(string entry, bool active)
        {
            // An empty entry skips the lookup and returns null; SetActive is called only on a real
            // change.
            Transform child = string.IsNullOrEmpty(entry) ? null : FindModelChild(entry);
            if (child && child.gameObject.activeSelf != active)
                child.gameObject.SetActive(active);
            return child;
        }

        // what the state aims at while it tracks; null without a tracker.

        protected HurtBox LockedTarget()
        {
            if (!Tracker)
                return null;
            return Tracker.GetTrackingTarget();
        }

        // the target direction from the body's core, flattened so a target above or below doesn't tilt the fire
        protected bool TryRayToTarget(HurtBox target, out Ray ray)
        {
            ray = default;
            if (!PhainonTracker.IsAlive(target) || !characterBody)
                return false;
            Vector3 core = characterBody.corePosition;
            Vector3 direction = target.transform.position - core;
            // Zeroing y flattens the ray, so a target straight above or below leaves a near-zero
            // vector and returns false.
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
                return false;
            ray = new Ray(core, direction.normalized);
            return true;
        }

        
        
        protected bool KhaslanaRigShown =>
            SwapController is var swap && swap && swap.HasRig &&
            swap.RigShown == KhaslanaSwapController.Rig.Khaslana;

        

        
private protected void HideWeaponIfClipSays(ClipInfo clip, string entry)
{
    // null means "the clip has nothing to say about the weapon": leave the
    // current state untouched, so a caller can't un-hide by omission

   if (clip == null || !clip.hideWeapon)
       return;
   HideWeapon(entry);
}

        private protected void DrawSword(bool flash)
        {
            // Nothing is drawn twice by one state, nor while the Khaslana rig is shown; OnExit
            // releases what was drawn here.
            if (drewSword || KhaslanaRigShown)
                return;
            SwordSheath sheath = GetComponent<SwordSheath>();
            if (!sheath)
                return;
            drewSword = sheath;
            sheath.Draw(flash, GetType().Name);
        }
        
        
            /// <summary>
            /// Follows the rig actually shown when the swap controller has one, otherwise the
            /// body's Khaslana form.
            /// </summary>
            internal FormVisuals Visuals =>
                FormVisuals.ForRig(SwapController is var swap && swap && swap.HasRig
                    ? swap.RigShown == KhaslanaSwapController.Rig.Khaslana
                    : IsKhaslana);

            private bool wantsWeaponHidden;
        private GameObject hiddenWeapon;

        internal const float ReleaseRevealDelay = 0.15f;

        private protected void HideWeapon(string entry)
        {
            // Set even when nothing gets hidden, so HandOverWeapon can still pass a weapon to this
            // state.
            wantsWeaponHidden = true;
            if (hiddenWeapon)
                return;
            Transform weapon = FindModelChild(entry);
            // Only an active weapon is claimed, so one that another state already hid is not
            // recorded here.
            if (weapon && weapon.gameObject.activeSelf)
            {
                weapon.gameObject.SetActive(false);
                hiddenWeapon = weapon.gameObject;
            }
        }
        
        
        
        /// <summary>
        /// Restore the weapon now.
        /// </summary>
        protected void RestoreWeapon() { RestoreWeaponAfter(0f); }

        /// <summary>
        /// Restore the weapon, or hand it to another state on this body that still wants it hidden. delay &gt; 0 waits
        /// that long before showing it.
        /// </summary>
        protected void RestoreWeaponAfter(float delay)
        {
            // Fields are cleared first, so WeaponHeldHidden no longer counts this state as holding
            // the weapon.
            GameObject weapon = hiddenWeapon;
            hiddenWeapon = null;
            wantsWeaponHidden = false;
            if (!weapon)
                return;
            // outer may already be gone, so every outer touch guards
            GameObject body = outer ? outer.gameObject : null;
            // Another state that still wants the weapon hidden takes it over, and it stays hidden.
            if (HandOverWeapon(body, weapon, this))
                return;
            // A delayed reveal needs a live body whose machine is not being destroyed; otherwise
            // the weapon is shown at once.
            if (delay > 0f && body && !outer.destroying)
                WeaponRevealDelay.Schedule(body, weapon, delay);
            else
                SwordSheath.Show(body, weapon);
        }

        /// <summary>
        /// Is ANY state on this body hiding exactly this weapon? A delayed restore reads it at run time: a new skill that
        /// hid the weapon during the pause won it, so the restore cedes instead of un-hiding under it.
        /// </summary>
        internal static bool WeaponHeldHidden(GameObject body, GameObject weapon)
        {
            if (!body || !weapon)
                return false;
            // Every state machine on the body is scanned, not just this state's own.
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                if (machine && machine.state is PhainonSkillState state && state.hiddenWeapon == weapon)
                    return true;
            return false;
        }

        private SwordSheath drewSword;

        internal static bool HandOverWeapon(GameObject body, GameObject weapon, PhainonSkillState except)
        {
            if (!body || !weapon)
                return false;
            // The weapon goes to the first state, in component order, that wants a hidden weapon
            // but holds none.
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                if (machine && machine.state is PhainonSkillState state && state != except && state.wantsWeaponHidden
                    && !state.hiddenWeapon)
                {
                    state.hiddenWeapon = weapon;
                    return true;
                }
            return false;
        }

        // plays the clip on its layer, or on its moving layers while the body moves or is airborne;
        // true when the moving layers took it.

       internal bool PlayAnim(AnimRef anim, float duration, float crossfade = 0.05f)
        {
            if (!anim.IsValid)
                return false;
            Animator animator = GetModelAnimator();
            // Moving layers are used only if the clip lists some and the animator reports moving
            // or not grounded.
            bool moving = anim.movingLayers != null && anim.movingLayers.Length > 0 && animator
                && (animator.GetBool("isMoving") || !animator.GetBool("isGrounded"));
            if (moving)
            {
                foreach (string layer in anim.movingLayers)
                    PlayOn(layer, anim, duration, crossfade);
            }
            else
                PlayOn(anim.layer, anim, duration, crossfade);
            return moving;
        }

        // releases a held clip early (landing, counter) when this machine is the one holding it.

        internal void ReleaseHeld(AnimRef anim, float crossfade = 0.1f)
        {
            ReleaseHeld(anim, GetModelAnimator(), crossfade);
        }

        // releases a held clip on a SPECIFIC animator: a swap cuts the rig on its own animator, so the release must use
        // the layer the clip ended on.

        internal void ReleaseHeld(AnimRef anim, Animator animator, float crossfade = 0.1f)
        {
            // Only clips marked as holding have anything to release.
            if (!anim.holds)
                return;
            ReleaseIfShowing(anim, animator, crossfade);
        }

        // releases a held clip, but ONLY while its state is still showing: after a long hold the locomotion layer has
        // taken over but the clip stays held, and blending back from it shows the first frames again (the blink).

        internal void ReleaseIfShowing(AnimRef anim, float crossfade = 0.1f)
        {
            ReleaseIfShowing(anim, GetModelAnimator(), crossfade);
        }

        // true once the state's own layer has started blending OUT of its clip.

        internal bool LayerTakenOver(AnimRef anim)
        {
            Animator animator = GetModelAnimator();
            if (!anim.IsValid || !animator || !animator.isActiveAndEnabled)
                return false;
            int index = animator.GetLayerIndex(anim.layer);
            // Not taken over unless the layer is in a transition, and that transition leads to a
            // state other than the clip's.
            if (index < 0 || !animator.IsInTransition(index))
                return false;
            return animator.GetNextAnimatorStateInfo(index).shortNameHash
                != Animator.StringToHash(anim.state);
        }
        
        
        
        private void ReleaseIfShowing(AnimRef anim, Animator animator, float crossfade)
        {
            if (!anim.IsValid || !animator || !animator.isActiveAndEnabled)
                return;
            int index = animator.GetLayerIndex(anim.layer);
            // A layer with no release state yields null and nothing is done.
            string released = index >= 0 ? BundleVisuals.ReleaseStateOn(animator, anim.layer) : null;
            if (released == null)
                return;
            int idle = Animator.StringToHash(anim.state);
            // Showing means the clip's state is current or is the transition target on that layer.
            bool showing = animator.GetCurrentAnimatorStateInfo(index).shortNameHash == idle
                || (animator.IsInTransition(index)
                    && animator.GetNextAnimatorStateInfo(index).shortNameHash == idle);
            if (!showing)
                return;
            animator.speed = 1f;
            animator.Update(0f);
            animator.CrossFadeInFixedTime(released, crossfade, index);
        }

        private void PlayOn(string layer, AnimRef anim, float duration, float crossfade)
        {
            // With no rate parameter the clip plays plainly; otherwise it is scaled to duration,
            // with a crossfade of at least 0.001 s.
            if (string.IsNullOrEmpty(anim.rateParam))
                PlayCrossfade(layer, anim.state, crossfade);
            else
                PlayCrossfade(layer, anim.state, anim.rateParam, duration, Mathf.Max(crossfade, MinRatedCrossfade));
        }

        // a rated clip needs a crossfade longer than zero, or the mixer divides by it; ~one frame is invisible.
        
        private const float MinRatedCrossfade = 0.001f;
    }
}
