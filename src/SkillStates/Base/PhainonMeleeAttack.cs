using System;
using System.Collections.Generic;
using EntityStates;
using PhainonMod.Modules;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.SkillStates.Base
{
    // Melee swing base: wind-up, damaging window, recovery.
    public abstract class PhainonMeleeAttack : PhainonSkillState
    {
        /// <summary>
        /// Timing fields below are fractions of baseDuration, not seconds; they are used until
        /// ApplyClipTiming succeeds.
        /// </summary>
        protected float damageCoefficient = 2f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected string hitboxName;
        protected float baseDuration = 0.6f;
        protected float attackStartTime = 0.25f;
        protected float attackEndTime = 0.45f;
        protected float earlyExitTime = 0.7f;
        protected float hitStopDuration = 0.1f;
        protected float hitHopVelocity = 4f;
        // Lunge speed along the facing (horizontal), applied only while the hitbox is live.
        protected float forwardStepSpeed = 4f;
        // Hit frame as a fraction of the clip (set by ApplyClipTiming); NaN when not set.
        private protected float hitFraction = float.NaN;
        // Fraction of the swing where the ribbon stops; NaN means it runs its full trail.
        private protected float ribbonStopFraction = float.NaN;
        protected bool snapToTarget = true;
        protected bool hitStopOncePerSwing;
        private protected AnimRef anim;
        protected string swingCue;
        private protected NetworkSoundEventDef hitCue;
        protected string swingSound;
        protected string hitSound;
        protected GameObject swingEffectPrefab;
        protected string swingMuzzle;
        protected GameObject hitEffectPrefab;
        private protected Material ribbonMaterial;
        private readonly List<HurtBox> hitResults = new List<HurtBox>();
        /// <summary>
        /// A set, so a target struck on several fixed steps counts once in HitCount.
        /// </summary>
        private readonly HashSet<HealthComponent> hitTargets = new HashSet<HealthComponent>();
        /// <summary>
        /// Static and keyed by the concrete type, so the missing-hit-effect warning is logged once
        /// per swing type for the whole session.
        /// </summary>
        private static readonly HashSet<Type> hitCueWarned = new HashSet<Type>();
        // Derives the swing timing from the clip's hit mark. Returns false when the clip or the mark
        // is missing, leaving the fallback timing in place.
        private protected bool ApplyClipTiming(ClipInfo clip, string hitTag = "hit")
        {
            if (clip == null || clip.length <= 0f)
            {
                return false;
            }
            float hit = clip.HitTime(hitTag);
            if (float.IsNaN(hit))
            {
                Log.Warning(GetType().Name + ": clip " + clip.name + " has no '" + hitTag + "' mark; keeping the fallback timing.");
                return false;
            }
            // The timing fields are fractions, so the duration has to become the clip length for
            // them to line up with the clip.
            baseDuration = clip.length;
            hitFraction = hit / clip.length;
            // Worked example with a 1.0 s clip and the hit mark at 0.5 s: hitFraction 0.5, start
            // (0.5 - 0.0333) / 1 = 0.467, end 0.6, exit max(0.6, 0.7) = 0.7. All of these are
            // fractions of duration, clamped to 0..1.
            attackStartTime = Mathf.Clamp01((hit - HitLead) / clip.length);
            attackEndTime = Mathf.Clamp01((hit + HitTrail) / clip.length);
            // The Max keeps the early exit from coming before the damaging window closes, even
            // when the clip ends soon after the hit.
            earlyExitTime = Mathf.Max(attackEndTime, Mathf.Clamp01((hit + ExitAfterHit) / clip.length));
            return true;
        }

        // Offsets from the clip's hit mark, in seconds: the damaging window opens HitLead before it and
        // closes HitTrail after it; the swing can be cancelled ExitAfterHit after it.
        internal const float HitLead = 0.0333f;
        internal const float HitTrail = 0.1f;
        internal const float ExitAfterHit = 0.2f;

        protected float duration;
        protected float stopwatch;
        protected Animator animator;
        protected bool inHitPause;
        private protected bool onMovingLayers;
        protected HurtBox snapTarget;
        private OverlapAttack attack;
        protected int HitCount => hitTargets.Count;
        protected int HitStopCount { get; private set; }
        protected bool SwingHit(HealthComponent health) => health && hitTargets.Contains(health);
        // Keeps the swing from hitting this target.
        protected void IgnoreInSwing(HealthComponent health)
        {
            // This does nothing before OnEnter has built the attack.
            if (attack != null && health)
            {
                attack.addIgnoredHitList(health);
            }
        }
        // Whether the swing was rolled as a crit; false before the attack exists.
        protected bool SwingCrit => attack != null && attack.isCrit;
        private bool hasSwung;
        private bool hasFired;
        private bool hasHopped;
        private float hitPauseTimer;
        private EntityStates.BaseState.HitStopCachedState hitStopCachedState;
        private bool hasHitStopCache;
        private Vector3 storedVelocity;
        private GameObject swingEffectInstance;
        private EffectManagerHelper swingEffectPooled;
        private bool ribbonStarted;
        private BladeRibbon ribbon;
        private bool hitStopPosePending;

        public override void OnEnter()
        {
            base.OnEnter();
            DrawSword(true);
            duration = baseDuration;
            animator = GetModelAnimator();
            // Swinging counts as combat, the same way shooting does.
            characterBody.outOfCombatStopwatch = 0f;
            // One second past the swing, so aim mode outlasts the state.
            characterBody.SetAimTimer(duration + 1f);
            // Aim at the locked target if there is one; otherwise turn the model to the crosshair.
            snapTarget = snapToTarget ? LockedTarget() : null;
            if (snapTarget && TryRayToTarget(snapTarget, out Ray toTarget))
            {
                StartAimMode(toTarget, duration + 1f, true);
            }
            else if (characterDirection && inputBank)
            {
                characterDirection.forward = GetAimRay().direction;
            }
            // The return value records whether the moving layers were used, which LogHitStopPose
            // needs to read the right layer.
            onMovingLayers = PlayAnim(anim, duration);
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = 0f,
                // Only a registered hit effect is used.
                hitEffectPrefab = EffectCheck.RegisteredOrNull(hitEffectPrefab, GetType().Name + " hit effect"),
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxName),
                // Rolled once per swing, not per target.
                isCrit = RollCrit()
            };
            attack.damageType = DamageTypeCombo.Generic;
            attack.damageType.damageSource = GetSkillDamageSource();
            if (isAuthority && attack.hitBoxGroup == null)
            {
                Log.Warning($"{GetType().Name}: hitbox group '{hitboxName}' not found on the model.");
            }
            PhainonSounds.Play(swingCue, gameObject);
            // With a hit effect the attack carries the hit cue to every client; without one the cue
            // is played on the attacker in OnHitEnemyAuthority.
            if (attack.hitEffectPrefab)
            {
                // If this yields NetworkSoundEventIndex.Invalid, OnHitEnemyAuthority plays the cue
                // on the attacker instead.
                attack.impactSound = PhainonSounds.NetworkCue(hitCue);
            }
            else if (isAuthority && hitCue && PhainonSounds.BankLoaded && hitCueWarned.Add(GetType()))
            {
                Log.Warning(GetType().Name + ": no hit effect to carry " + hitCue.eventName + "; it plays on the attacker only.");
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            UpdateFacing();

            // Hit pause: hold the body still and the animation at rate 0 until the timer runs out.
            if (inHitPause)
            {
                if (hitStopPosePending)
                {
                    hitStopPosePending = false;
                    LogHitStopPose();
                }
                hitPauseTimer -= Time.fixedDeltaTime;
                if (characterMotor)
                {
                    characterMotor.velocity = Vector3.zero;
                }
                if (animator && !string.IsNullOrEmpty(anim.rateParam))
                {
                    animator.SetFloat(anim.rateParam, 0f);
                }
                if (hitPauseTimer <= 0f)
                {
                    EndHitPause();
                }
                return;
            }

            stopwatch += Time.fixedDeltaTime;

            UpdateRibbon();

            // Forward lunge along the facing while the hitbox is live, applied as a flat displacement.
            if (isAuthority && forwardStepSpeed > 0f && characterMotor && characterDirection
                && stopwatch >= duration * attackStartTime && stopwatch <= duration * attackEndTime)
            {
                Vector3 flat = characterDirection.forward * (forwardStepSpeed * Time.fixedDeltaTime);
                characterMotor.AddDisplacement(new Vector3(flat.x, 0f, flat.z));
            }
            // Fires on every fixed step inside the window, not once.
            if (stopwatch >= duration * attackStartTime && stopwatch <= duration * attackEndTime)
            {
                FireAttack();
            }
            // Only the authority ends the state; other clients follow the authority.
            if (isAuthority && stopwatch >= duration)
            {
                OnSwingCompleteAuthority();
            }
        }

        // Runs when the swing's duration is over (authority only).
        protected virtual void OnSwingCompleteAuthority()
        {
            outer.SetNextStateToMain();
        }

        // Faces the snap target until the damaging window closes, then hands facing back to the aim.
        protected virtual void UpdateFacing()
        {
            if (snapTarget && stopwatch <= duration * attackEndTime && TryRayToTarget(snapTarget, out Ray toTarget))
            {
                SetFacingOverride(toTarget.direction);
                StartAimMode(toTarget, 0.5f, false);
                return;
            }
            ClearFacingOverride();
            StartAimMode(0.5f, false);
        }

        // Fires a swing that never reached its window, ends any hit pause and clears the swing's effects.
        public override void OnExit()
        {
            // FireAttack comes before the hit pause is ended because a hit landed here can start a
            // pause, and that pause must still be released.
            if (!hasFired)
            {
                FireAttack();
            }
            if (inHitPause)
            {
                EndHitPause();
            }
            // This runs after EndHitPause, which has already set the effect's duration back.
            ReleaseSwingEffect();
            if (ribbon)
            {
                ribbon.Stop();
                ribbon = null;
            }
            base.OnExit();
        }

        // Starts the ribbon shortly before the hit frame and stops it after its trail or at the
        // clip's stop mark, whichever comes first.
        private void UpdateRibbon()
        {
            if (!ribbonMaterial)
            {
                return;
            }
            // The ribbon is keyed to the hit frame when the clip gave one, else to the window
            // start.
            float on = duration * (float.IsNaN(hitFraction) ? attackStartTime : hitFraction);
            float off = on + BladeRibbon.Trail;
            if (!float.IsNaN(ribbonStopFraction))
            {
                // The stop mark can only shorten the trail, never lengthen it.
                off = Mathf.Min(off, duration * ribbonStopFraction);
            }
            // ribbonStarted stops a second spawn after the ribbon stops. The else keeps start and
            // stop out of the same step.
            if (!ribbonStarted && stopwatch >= on - BladeRibbon.Lead)
            {
                ribbonStarted = true;
                ribbon = BladeRibbon.Spawn(GetModelTransform(), FindModelChild("SwordBase"),
                    FindModelChild("SwordTip"), ribbonMaterial);
            }
            else if (ribbon && stopwatch >= off)
            {
                ribbon.Stop();
                ribbon = null;
            }
        }

        // Plays the swing once and fires the overlap attack; runs on every client, but the hit
        // itself is authority-only.
        private void FireAttack()
        {
            if (!hasSwung)
            {
                hasSwung = true;
                if (!PhainonSounds.BankLoaded)
                {
                    Util.PlaySound(swingSound, gameObject);
                }
                SpawnSwingEffect();
                OnSwingStarted();
            }
            // Set on every client, so OnExit never fires the swing a second time.
            hasFired = true;
            // Other clients only get the sound and effects. With no hitbox group nothing is ever
            // dealt.
            if (!isAuthority || !attack.hitBoxGroup)
            {
                return;
            }
            // Cleared each call so hitResults only holds this step's hurtboxes.
            hitResults.Clear();
            // If the overlap throws, report it and keep the hits gathered so far.
            bool struck;
            try
            {
                struck = attack.Fire(hitResults);
            }
            catch (System.Exception thrown)
            {
                PhainonMod.Core.AttackUtil.ReportDamageException(thrown, GetType().Name);
                // The overlap list is emptied so a partly built list is not carried into the next
                // step.
                attack.overlapList.Clear();
                struck = hitResults.Count > 0;
            }
            if (struck)
            {
                foreach (HurtBox hurtBox in hitResults)
                {
                    if (hurtBox && hurtBox.healthComponent)
                    {
                        hitTargets.Add(hurtBox.healthComponent);
                    }
                }
                // Runs on every step that strikes. The hop and the freeze guard themselves with
                // their own flags.
                OnHitEnemyAuthority();
            }
        }

        // Runs once, the first time the hitbox opens.
        protected virtual void OnSwingStarted()
        {
        }

        // Spawns the swing effect at the muzzle when there is no ribbon.
        private void SpawnSwingEffect()
        {
            // A ribbon replaces the muzzle effect, so the two never both play.
            if (ribbonMaterial || !swingEffectPrefab || string.IsNullOrEmpty(swingMuzzle))
            {
                return;
            }
            if (EffectCatalog.FindEffectIndexFromPrefab(swingEffectPrefab) != EffectIndex.Invalid)
            {
                // Registered effect: the shared muzzle flash.
                EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, swingMuzzle, false);
                return;
            }
            // Unregistered effect: attach it to the muzzle so hit pause can hold it.
            Transform muzzle = FindModelChild(swingMuzzle);
            // Stops a second instance when FireAttack's first-swing branch runs again.
            if (!muzzle || swingEffectInstance)
            {
                return;
            }
            if (EffectManager.ShouldUsePooledEffect(swingEffectPrefab))
            {
                swingEffectPooled = EffectManager.GetAndActivatePooledEffect(swingEffectPrefab, muzzle, true);
                // The pool may hand back nothing, which leaves no instance to scale or release.
                swingEffectInstance = swingEffectPooled ? swingEffectPooled.gameObject : null;
            }
            else
            {
                swingEffectInstance = UnityEngine.Object.Instantiate(swingEffectPrefab, muzzle);
            }
            SetSwingEffectDuration(false);
        }
        // Freezes (or releases) the ribbon and stretches the swing effect's duration while frozen.
        private void SetSwingEffectDuration(bool frozen)
        {
            if (ribbon)
            {
                ribbon.SetFrozen(frozen);
            }
            ScaleParticleSystemDuration durationScaler = swingEffectInstance ? swingEffectInstance.GetComponent<ScaleParticleSystemDuration>() : null;
            if (durationScaler)
            {
                // The 20 s duration keeps the particles from finishing while frozen. Releasing
                // sets back the prefab's own duration.
                durationScaler.newDuration = frozen ? 20f : durationScaler.initialDuration;
            }
        }
        // Returns or destroys the swing effect when the state exits.
        private void ReleaseSwingEffect()
        {
            // A pooled effect goes back to its pool rather than being destroyed.
            if (swingEffectPooled)
            {
                swingEffectPooled.ReturnToPool();
            }
            else if (swingEffectInstance)
            {
                Destroy(swingEffectInstance);
            }
            swingEffectInstance = null;
            swingEffectPooled = null;
        }

        // Runs when the swing lands a hit (authority only).
        protected virtual void OnHitEnemyAuthority()
        {
            // Without a networked impact sound the hit cue plays on the attacker.
            if (attack.impactSound == NetworkSoundEventIndex.Invalid)
            {
                Util.PlaySound(PhainonSounds.BankLoaded && hitCue
                    ? hitCue.eventName : hitSound, gameObject);
            }
            // Single hop per swing, only when airborne.
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && !characterMotor.isFlying
                    && hitHopVelocity > 0f)
                {
                    SmallHop(characterMotor, hitHopVelocity);
                }
                // Set even when grounded, so a first hit on the ground uses up the swing's hop.
                hasHopped = true;
            }

            // Hit pause: brief freeze on contact; only the first when hitStopOncePerSwing is set.
            if (!inHitPause && hitStopDuration > 0f && characterMotor
                && (!hitStopOncePerSwing || HitStopCount <= 0))
            {
                {
                    HitStopCount++;
                    storedVelocity = characterMotor.velocity;
                    // Without a rate parameter there is no animator state to cache, and
                    // EndHitPause restores only the stored velocity.
                    hasHitStopCache = animator && !string.IsNullOrEmpty(anim.rateParam);
                    if (hasHitStopCache)
                    {
                        hitStopCachedState = CreateHitStopCachedState(characterMotor, animator, anim.rateParam);
                    }
                    hitPauseTimer = hitStopDuration;
                    inHitPause = true;
                    SetSwingEffectDuration(true);
                    // The pose is logged from the next FixedUpdate.
                    hitStopPosePending = true;
                }
            }
        }

        // Logs the frozen state's time and where the sword tip sits relative to the body, once per freeze.
        private void LogHitStopPose()
        {
            string time = "-";
            if (animator && anim.IsValid)
            {
                string layer = onMovingLayers && anim.movingLayers != null && anim.movingLayers.Length > 0
                    ? anim.movingLayers[anim.movingLayers.Length - 1] : anim.layer;
                int index = animator.GetLayerIndex(layer);
                if (index >= 0)
                {
                    int hash = Animator.StringToHash(anim.state);
                    // During a blend into the swing state the next state holds its time; the
                    // current one is still the old clip.
                    AnimatorStateInfo info = animator.IsInTransition(index)
                        && animator.GetNextAnimatorStateInfo(index).shortNameHash == hash
                        ? animator.GetNextAnimatorStateInfo(index) : animator.GetCurrentAnimatorStateInfo(index);
                    time = info.shortNameHash == hash
                        ? (info.normalizedTime * info.length).ToString("0.000") + " s" : "other state";
                }
            }
            string tip = "-";
            Transform tipBone = FindModelChild("SwordTip");
            if (tipBone && characterDirection)
            {
                Vector3 flat = characterDirection.forward; flat.y = 0f; flat.Normalize();
                // Up crossed with the flat facing points to the character's right, so a positive
                // side value means right of the body.
                Vector3 side = Vector3.Cross(Vector3.up, flat);
                Vector3 offset = tipBone.position - transform.position;
                tip = "side " + Vector3.Dot(offset, side).ToString("+0.00;-0.00") + " fwd "
                    + Vector3.Dot(offset, flat).ToString("+0.00;-0.00")
                    + " up " + offset.y.ToString("+0.00;-0.00") + " m";
            }
            Log.Trace(GetType().Name + ": hit-stop at " + stopwatch.ToString("0.000") + " s (window "
                + (duration * attackStartTime).ToString("0.000") + " s), frozen " + anim.state
                + " at " + time + " state time, tip " + tip);
        }

        private void EndHitPause()
        {
            inHitPause = false;
            // Release the swing effect, then restore the motor from the cached state or stored velocity.
            SetSwingEffectDuration(false);
            if (!characterMotor)
            {
                return;
            }
            // The cached state restores both the motor and the animator rate, so stored velocity
            // is not applied on top of it.
            if (hasHitStopCache)
            {
                ConsumeHitStopCachedState(hitStopCachedState, characterMotor, animator);
                return;
            }
            characterMotor.velocity = storedVelocity;
        }

        // Anything can interrupt once the early-exit time is reached.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the early-exit time only Skill priority or higher can interrupt.
            return stopwatch >= duration * earlyExitTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}
