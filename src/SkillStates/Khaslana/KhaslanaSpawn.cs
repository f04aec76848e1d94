/*
 * Runs a two-phase transformation cast. The start clip always plays. A reveal clip follows only
 * when the swap controller has a rig and the body is still Khaslana, and the machine then returns
 * to main. A sphere effect is timed to form around the start clip's swing mark and to dispel
 * around the reveal's swing mark. While the fully formed sphere is up, the model is hidden and the
 * authority lifts the body by root motion; optional camera shots, flashes and a chest flare run
 * alongside. FixedUpdate advances the phase first and then ticks the sphere, camera effects, flare
 * and rise, so each tick sees the phase it has just set. OnExit closes anything still open and
 * logs one summary line.
 */
using RoR2;
using BepInEx.Configuration;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.SkillStates.Base;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using PhainonMod.Modules;
using RoR2.CameraModes;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Khaslana
{
    public class KhaslanaSpawn : PhainonSkillState, ICinematicState
    {
        /// <summary>
        /// Used when the start clip has no timing data; revealFallbackDuration covers a reveal clip
        /// that has no timing data.
        /// </summary>
        public static float fallbackDuration = 0.8f;
        public static float revealFallbackDuration = 1.8f;

        #region Sphere Config

        /// <summary>
        /// Added to the start swing time to place the sphere's start.
        /// </summary>
        public static float SphereStartOffset = 0f;
        /// <summary>
        /// Time the sphere takes to form; the orbit shot and the model hide both wait this long
        /// after the sphere starts.
        /// </summary>
        public static float SphereFormDuration = 0.2f;
        /// <summary>
        /// Added to the reveal swing time when placing the dispel.
        /// </summary>
        public static float SphereDispelOffset = 0f;
        public static bool SphereHidesModel = true;
        /// <summary>
        /// Total lift in metres over the sphere's span; zero or less turns the rise off.
        /// </summary>
        public static float RiseHeight = 4f;

        #endregion Sphere Config

        /// <summary>
        /// Name of the hit mark looked up in the start and reveal clips; the two fallbacks below
        /// (0.8667 s and 15/60 = 0.25 s) apply when a clip or its mark is missing.
        /// </summary>
        internal const string SwingMark = "swing";
        internal const float StartSwingFallback = 0.8667f;
        internal const float RevealSwingFallback = 15f / 60f;
        /// <summary>
        /// Added to the time since the reveal began to pick where the hero camera track resumes.
        /// </summary>
        internal const float RevealClipStart = 276f / 60f;

        private enum Phase { Start, Reveal, Done }
        private Phase phase;
        private float startDuration;
        private float revealDuration;
        /// <summary>
        /// Stays 0 until BeginReveal runs, and the summary reads a non-positive value as "not
        /// reached".
        /// </summary>
        private float revealStartedAt;
        private AnimRef startAnim;
        private AnimRef revealAnim;
        /// <summary>
        /// The clip currently held on the rig, released on each transition and on exit.
        /// </summary>
        private AnimRef heldAnim;
        private KhaslanaSwapController swap;

        private float startSwing;
        private float revealSwing;
        private float sphereStartAt;
        private float dispelAt;
        private SphereStage sphereStage;
        private TransformSphere sphere;
        /// <summary>
        /// The text fields here only feed the summary logged on exit.
        /// </summary>
        private string sphereOutcome = "not reached";
        private string burstNote = "none";
        /// <summary>
        /// A value of -1 means the model was never hidden or shown by this state.
        /// </summary>
        private float hiddenAt = -1f;
        private float shownAt = -1f;
        private bool sphereSpawned;
        private CharacterModel characterModel;
        /// <summary>
        /// Guards invisibilityCount so that this state adds at most one increment and removes only
        /// its own.
        /// </summary>
        private bool modelHidden;
        private EntityStateMachine bodyMachine;
        private bool rising;
        private bool rose;
        private float riseFrom, riseTo, riseHeight;
        /// <summary>
        /// Running total of lift handed to the motor; it caps the lift so the sum never exceeds
        /// riseHeight.
        /// </summary>
        private float riseRequested;
        private float riseMeasured;
        private float riseStartY;
        /// <summary>
        /// Counts ticks whose lift was dropped because the Body machine was busy; the skipped lift
        /// is not made up later.
        /// </summary>
        private int riseSkippedTicks;
        private bool summaryLogged;
        private string glowNote = "off (Glow Outline config)";
        private PhainonGlowOutline glow;
        private CinematicCamera cinematicCamera;
        private bool orbitShown;
        private bool pullbackFxDone;

        private bool worldFx;
        private string chestFlareNote = "off (Cinematic Effects)";
        private FlareBillboard chestFlare;
        private bool chestFlareDone;

        private enum SphereStage { Pending, Live, Closed }

        public override void OnEnter()
        {
            base.OnEnter();
            // Paired with ReleaseInvincibility(CinematicGrace) at the end of OnExit.
            HoldInvincibility();
            if (isAuthority)
            {
                // Leashed for the whole cast. Started on the authority only.
                PhainonMod.SkillStates.Base.CinematicHold.Engage(gameObject, true);
                PhainonMod.SkillStates.Base.CinematicHold.StopMomentum(characterMotor);
                PhainonMod.SkillStates.Base.CinematicHold.FreezeFacing(characterDirection, GetType().Name);
            }

            swap = SwapController;
            if (swap)
            {
                // The rig is held in the pre-reveal mode here; BeginReveal switches it to true.
                swap.HoldRig(this, false);
                swap.Swap();
            }
            glow = PhainonGlowOutline.ForMoment(characterBody);
            if (glow)
            {
                glow.SetGlowFollowingForm(true, 0.65f);
                glowNote = "on " + Describe(glow);
            }

            var f = FormVisuals.Phainon;
            startAnim = f.transformStart;
            var startClip = f.Timing(startAnim);
            // startClip is kept for PlanSphere, which reads its swing mark.
            startDuration = startClip != null ? startClip.length : fallbackDuration;
            var k = FormVisuals.Khaslana;
            // Without a swap controller that has a rig, revealAnim stays default, revealDuration
            // becomes 0, and the cast ends after the start phase.
            revealAnim = swap && swap.HasRig ? k.transformReveal : default;
            var revealClip = revealAnim.IsValid ? k.Timing(revealAnim) : null;
            revealDuration = !revealAnim.IsValid ? 0f
                : revealClip != null ? revealClip.length : revealFallbackDuration;

            phase = Phase.Start;
            // The start clip skips its 0.05 s crossfade when a camera shot will frame it.
            bool hero = revealDuration > 0f && CinematicCamera.For(characterBody);
            PlayAnim(startAnim, startDuration, hero ? 0f : 0.05f);
            heldAnim = startAnim;

            // This is a provisional plan; BeginReveal recomputes dispelAt from the tick on which
            // the reveal actually begins.
            PlanSphere(startClip, revealClip, startDuration, revealDuration,
                out startSwing, out revealSwing, out sphereStartAt, out dispelAt);

            var modelTransform = GetModelTransform();
            characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            sphereStage = SphereStage.Pending;

            // The cue is sized to cover both phases.
            PlayLongCue("Play_Phainon_TransformStart", startDuration + revealDuration);

            cinematicCamera = revealDuration > 0f ? CinematicCamera.For(characterBody) : null;
            // If the shot fails to play, the camera is dropped so that every later camera call is
            // skipped.
            if (cinematicCamera && !cinematicCamera.Play("transform",
                    RigTransform(), 0f, 1f, 0f, new[] { "TransformClose" }))
                cinematicCamera = null;

            worldFx = Config.cinematicEffects.Value;
            // The flare note is changed from its "off" text only when effects are enabled.
            if (worldFx) chestFlareNote = "not reached";
        }

        /// <summary>
        /// Spawns the flare once, during the start phase, at ChestFlareAt, grows it until
        /// ChestFlareEndAt, and then ends it. If the phase moves on before the flare spawns, it is
        /// never spawned.
        /// </summary>
        private void TickChestFlare()
        {
            if (!worldFx || chestFlareDone) return;
            if (!chestFlare)
            {
                if (phase != Phase.Start) { chestFlareDone = true; return; }
                if (fixedAge < CinematicFx.ChestFlareAt) return;
                Transform belly = CinematicFx.ModelChild(characterBody, CinematicFx.ChestFlareEntry);
                chestFlare = FlareBillboard.Spawn("PhainonChestFlare", CinematicFx.GoldFlare, CinematicFx.ChestFlareTint,
                    belly ? belly.position : characterBody.corePosition, CinematicFx.ChestFlareSizeFrom,
                    CinematicFx.FlareSpin, CinematicFx.ChestFlareTint, CinematicFx.ChestFlareLightRange);
                if (!chestFlare)
                {
                    chestFlareDone = true;
                    chestFlareNote = "none (no flare material)";
                    return;
                }
                chestFlare.Follow(belly, Vector3.zero, CinematicFx.ChestFlarePull);
                // Clamped to at least 0.05 s so a spawn that lands at or after ChestFlareEndAt
                // still gets a positive grow time.
                float sec = Mathf.Max(0.05f, CinematicFx.ChestFlareEndAt - fixedAge);
                chestFlare.SizeTo(CinematicFx.ChestFlareSizeTo, sec);
                chestFlare.LightTo(CinematicFx.ChestFlareLight, sec);
                // The "-?" is a placeholder that EndChestFlare replaces with the end time.
                chestFlareNote = $"{fixedAge:0.###}-? s on {(belly ? CinematicFx.ChestFlareEntry : $"his core (no {CinematicFx.ChestFlareEntry} entry)")}";
            }
            else if (fixedAge >= CinematicFx.ChestFlareEndAt) EndChestFlare(CinematicFx.ChestFlareFade);
        }

        /// <summary>
        /// Can be called more than once; after the first call it only sets the done flag again.
        /// </summary>
        private void EndChestFlare(float fade)
        {
            if (chestFlare)
            {
                chestFlare.End(fade, 1.3f);
                chestFlareNote = chestFlareNote.Replace("-?", $"-{fixedAge:0.###}");
            }
            chestFlare = null;
            chestFlareDone = true;
        }

        // The pullback's effects: flash, speed lines, aberration, then the gold grade.
        private void PullbackFx()
        {
            // Set first so that the caller's pullbackFxDone check fires this only once.
            pullbackFxDone = true;
            cinematicCamera.Flash(CinematicFx.TransformFlashColor, CinematicFx.TransformFlashPeak,
                CinematicFx.TransformFlashRamp, CinematicFx.TransformFlashHold,
                CinematicFx.TransformFlashFade, CinematicFx.TransformFlashHdr);
            cinematicCamera.SpeedLines(CinematicFx.TransformLinesTint, CinematicFx.LinesDuration);
            cinematicCamera.Aberration(CinematicFx.TransformAberration, CinematicFx.TransformAberrationTime);
            cinematicCamera.Grade(CinematicLook.Gold, CinematicFx.TransformGradeIn);
        }

        private Transform RigTransform()
        {
            var animator = GetModelAnimator();
            // Returns null when there is no animator.
            return animator ? animator.transform : null;
        }

        internal static void PlanSphere(ClipInfo startClip, ClipInfo revealClip, float startDuration,
            float revealDuration, out float startSwing, out float revealSwing, out float sphereStart, out float dispel)
        {
            // Example with neither clip and the default config: startDuration 0.8, revealDuration
            // 1.8, startSwing 0.8667, revealSwing 0.25, dispel = clamp(0.8 + 0.25, 0.8, 2.6) =
            // 1.05, sphereStart = clamp(0.8667, 0, 1.05 - 0.2 = 0.85) = 0.85.
            startSwing = startClip != null ? startClip.HitTime(SwingMark, StartSwingFallback) : StartSwingFallback;
            revealSwing = revealClip != null ? revealClip.HitTime(SwingMark, RevealSwingFallback) : RevealSwingFallback;

            dispel = DispelTime(startDuration, revealDuration, revealSwing);
            // The upper clamp makes the sphere start early enough to finish forming before the
            // dispel, and never before 0.
            sphereStart = Mathf.Clamp(startSwing + SphereStartOffset,
                0f, Mathf.Max(0f, dispel - Mathf.Max(0f, SphereFormDuration)));
        }

        private static float DispelTime(float flipAt, float revealDuration, float revealSwing)
        {
            // With no reveal, the dispel falls at the end of the start phase; otherwise it is kept
            // inside the reveal window.
            return revealDuration <= 0f ? flipAt
                : Mathf.Clamp(flipAt + revealSwing + SphereDispelOffset, flipAt, flipAt + revealDuration);
        }

        public override void FixedUpdate()
        {
            // Read before base.FixedUpdate advances fixedAge, so TickRise covers exactly this
            // tick's interval.
            float previousAge = fixedAge;
            base.FixedUpdate();

            switch (phase)
            {
                case Phase.Start:
                    if (fixedAge >= startDuration)
                    {
                        // The reveal needs both a planned reveal and a body that is still Khaslana
                        // at the moment of the flip.
                        if (revealDuration > 0f && FormStillKhaslana()) BeginReveal();
                        else phase = Phase.Done;
                    }
                    break;
                case Phase.Reveal:
                    // A revert during the reveal drops the clip and the rig and aborts the sphere
                    // without a burst.
                    if (!FormStillKhaslana())
                    {
                        ReleaseHeld(heldAnim, 0.1f);
                        heldAnim = default;
                        if (swap) swap.ReleaseRig(this);
                        CloseSphere(false, $"aborted at {fixedAge:0.###} s (reverted mid-reveal)");
                        phase = Phase.Done;
                    }
                    else if (fixedAge >= revealStartedAt + revealDuration) phase = Phase.Done;
                    break;
            }

            // Runs after the phase switch, so a phase that becomes Done on this tick closes or
            // dispels the sphere on the same tick.
            TickSphere();
            if (cinematicCamera && !pullbackFxDone && fixedAge >= CinematicFx.TransformFlashAt) PullbackFx();
            TickChestFlare();
            // Only the authority moves the body.
            if (isAuthority) TickRise(previousAge, fixedAge);

            if (isAuthority && phase == Phase.Done) outer.SetNextStateToMain();
        }

        private bool FormStillKhaslana()
        {
            // Falls back to the state's own IsKhaslana when there is no swap controller.
            return swap ? swap.isKhaslana : IsKhaslana;
        }

        /// <summary>
        /// Only reached when revealDuration &gt; 0, which requires swap to have a rig, so swap is
        /// non-null here.
        /// </summary>
        private void BeginReveal()
        {
            ReleaseHeld(heldAnim, 0.1f);
            heldAnim = default;
            swap.HoldRig(this, true);
            phase = Phase.Reveal;
            revealStartedAt = fixedAge;
            PlayAnim(revealAnim, revealDuration, 0.05f);
            heldAnim = revealAnim;
            PhainonMod.Modules.PhainonSounds.Play("Play_Phainon_TransformReveal", gameObject);
            // Recomputed from the actual flip tick, so a late flip moves the dispel by the same
            // amount.
            dispelAt = DispelTime(revealStartedAt, revealDuration, revealSwing);

            if (sphere) sphere.Pulse();
            if (glow)
            {
                glow.SetGlowFollowingForm(true, 0.65f);
                glowNote += ", flip " + Describe(glow);
            }
        }

        private static string Describe(PhainonGlowOutline glow)
        {
            var color = PhainonGlowOutline.FormColor(glow.GetComponent<CharacterBody>());
            // Names the two known form colours and prints any other colour raw.
            return color == PhainonGlowOutline.KhaslanaColor ? "ice"
                : color == PhainonGlowOutline.PhainonColor ? "gold" : color.ToString();
        }

        /// <summary>
        /// Moves the sphere from Pending to Live to Closed; it never moves backwards.
        /// </summary>
        private void TickSphere()
        {
            if (sphereStage == SphereStage.Pending)
            {
                // The phases ended before the sphere's start time arrived.
                if (phase == Phase.Done)
                {
                    sphereStage = SphereStage.Closed;
                    sphereOutcome = FormStillKhaslana()
                        ? "not formed (the phases ended first)" : "skipped (reverted before the sphere)";
                    return;
                }
                if (fixedAge < sphereStartAt) return;

                if (!FormStillKhaslana())
                {
                    sphereStage = SphereStage.Closed;
                    sphereOutcome = "skipped (reverted before the sphere)";
                    return;
                }
                StartSphere();
            }

            if (sphereStage != SphereStage.Live) return;

            if (!FormStillKhaslana())
            {
                CloseSphere(false, $"aborted at {fixedAge:0.###} s (reverted)");
                return;
            }
            // In the no-reveal case dispelAt equals startDuration and the phase reaches Done at
            // that same point, so the sphere dispels when the start phase ends.
            if (phase == Phase.Done || (phase == Phase.Reveal && fixedAge >= dispelAt))
            {
                CloseSphere(true, $"dispelled at {fixedAge:0.###} s");
                return;
            }

            if (!orbitShown && fixedAge >= sphereStartAt + SphereFormDuration)
            {
                orbitShown = true;
                if (cinematicCamera && CameraTracks.TryGet("TransformOrbit", out CameraTrack orbit))
                {
                    // The playback rate stretches the orbit track over the time left before the
                    // dispel. Example: a 2 s track with 0.5 s left plays at rate 4; the remaining
                    // time is floored at 0.1 s.
                    float sec = Mathf.Max(0.1f, dispelAt - fixedAge);
                    cinematicCamera.Play("transform", RigTransform(),
                        orbit.start, (orbit.End - orbit.start) / sec, 0f, new[] { "TransformOrbit" });
                }
            }

            // The model is hidden only once a spawned sphere has finished forming.
            if (SphereHidesModel && sphere && !modelHidden && fixedAge >= sphereStartAt + SphereFormDuration)
                HideModel();
        }

        private void StartSphere()
        {
            sphereStage = SphereStage.Live;
            sphereOutcome = "live";
            sphere = TransformSphere.Spawn(characterBody);
            // Records whether a sphere object came back; the flash and the rise run even when none
            // did.
            sphereSpawned = sphere;
            if (sphere) sphere.Form(SphereFormDuration);
            SpawnFlash();
            BeginRise();
        }

        private void CloseSphere(bool dispel, string outcome)
        {
            // Acts only on a live sphere, so later calls from FixedUpdate or OnExit do nothing.
            if (sphereStage != SphereStage.Live) return;
            sphereStage = SphereStage.Closed;
            sphereOutcome = outcome;
            if (sphere)
            {
                if (dispel) sphere.Dispel(); else sphere.Abort();
            }
            sphere = null;
            // Bursts and a second flash mark a real dispel; an abort has none.
            if (dispel && characterBody)
            {
                burstNote = PhainonEffects.SpawnBursts(TransformSphere.CenterOf(characterBody));
                SpawnFlash();
            }
            if (cinematicCamera)
            {
                // A dispel during the reveal carries the camera on into the reveal's hero shot.
                if (dispel && phase == Phase.Reveal)
                {
                    cinematicCamera.Play("transform", RigTransform(),
                        RevealClipStart + (fixedAge - revealStartedAt), 1f, 0f, new[] { "TransformHero" });
                    cinematicCamera.Flash(CinematicFx.RevealFlashColor, CinematicFx.RevealFlashPeak,
                        CinematicFx.RevealFlashRamp, CinematicFx.RevealFlashHold,
                        CinematicFx.RevealFlashFade, CinematicFx.RevealFlashHdr);
                    cinematicCamera.SpeedLines(CinematicFx.TransformLinesTint, CinematicFx.LinesDuration);
                    cinematicCamera.HeroSun();
                }
                else
                {
                    // Outside the reveal, or on an abort, the shot ends and the camera is dropped.
                    cinematicCamera.Stop(dispel ? "dispelled without a reveal" : "the sphere was aborted", -1f);
                    cinematicCamera = null;
                }
            }
            // Every close brings the model back and ends the rise.
            ShowModel();
            StopRise();
        }

        private void SpawnFlash()
        {
            var flash = KhaslanaForm.spawnEffect;
            if (characterBody && EffectCheck.IsRegistered(flash, "Khaslana spawn effect"))
            {
                EffectManager.SpawnEffect(flash,
                    new EffectData { origin = TransformSphere.CenterOf(characterBody), scale = characterBody.radius * 3f },
                    false);
            }
        }

        private void HideModel()
        {
            if (modelHidden || !characterModel) return;
            // invisibilityCount is a counter, so this increment is undone by exactly one decrement
            // in ShowModel.
            characterModel.invisibilityCount++;
            modelHidden = true;
            hiddenAt = fixedAge;
        }

        private void ShowModel()
        {
            if (!modelHidden) return;
            modelHidden = false;
            shownAt = fixedAge;
            if (characterModel) characterModel.invisibilityCount--;
        }

        /// <summary>A small rootmotion lift over the sphere's phase.</summary>
        private void BeginRise()
        {
            // The rise spans from the sphere's start to dispelAt, as known at the sphere's start,
            // and never ends before it begins.
            if (!isAuthority || !characterMotor || RiseHeight <= 0f) return;
            rising = true;
            rose = true;
            riseFrom = sphereStartAt;
            riseTo = Mathf.Max(sphereStartAt, dispelAt);
            riseHeight = RiseHeight;
            // Used when the rise stops to measure the height actually gained.
            riseStartY = transform ? transform.position.y : 0f;
        }

        private void TickRise(float previousAge, float age)
        {
            if (!rising) return;
            if (!characterMotor) { rising = false; return; }
            // Only the overlap of this tick with [riseFrom, riseTo] lifts. Example: a 0.85–1.05 s
            // span, a height of 4 and a tick from 0.9 to 0.95 s give u of 0.25 and 0.5, smoothstep
            // values of 0.15625 and 0.5, and a lift of 0.34375 × 4 = 1.375 m.
            float from = Mathf.Max(previousAge, riseFrom);
            float to = Mathf.Min(age, riseTo);
            if (to > from)
            {
                // The tick is skipped while the Body machine is busy with another state.
                if (bodyMachine && !bodyMachine.IsInMainState() && !(bodyMachine.state is CinematicHold))
                {
                    riseSkippedTicks++;
                }
                else
                {
                    float lift = Mathf.Min((RiseProgress(to) - RiseProgress(from)) * riseHeight,
                        riseHeight - riseRequested);
                    // Zeroing velocity each tick keeps built-up motion from adding to or fighting
                    // the lift.
                    characterMotor.velocity = Vector3.zero;
                    if (lift > 0f)
                    {
                        // Forces the motor off the ground so that the upward root motion is not
                        // held at ground level.
                        if (characterMotor.isGrounded) characterMotor.Motor.ForceUnground(0.1f);
                        characterMotor.rootMotion += Vector3.up * lift;
                        riseRequested += lift;
                    }
                }
            }
            // The rise stops once riseTo is reached.
            if (age >= riseTo) StopRise();
        }

        /// <summary>0 at the ease start, 1 at the end — the smoothstep shape of his lift curve.</summary>
        private float RiseProgress(float t)
        {
            float span = riseTo - riseFrom;
            // A zero span yields progress 1 at once, so the whole lift lands on the first tick
            // that overlaps it.
            float u = span > 0f ? Mathf.Clamp01((t - riseFrom) / span) : 1f;
            return u * u * (3f - 2f * u);
        }

        private void StopRise()
        {
            if (!rising) return;
            rising = false;
            if (characterMotor) characterMotor.velocity = Vector3.zero;
            // The measured height is NaN when there is no transform.
            riseMeasured = transform ? (transform.position.y - riseStartY) : float.NaN;
        }

        public override void OnExit()
        {
            if (sphereStage == SphereStage.Live)
            {
                // Left while the sphere is still live: near its own dispel time it is treated as the dispel.
                bool near = FormStillKhaslana() && fixedAge >= dispelAt - 0.25f
                            && healthComponent && healthComponent.alive && !outer.destroying;
                CloseSphere(near, near
                    ? $"dispelled at {fixedAge:0.###} s (state left near its dispel time: a trailing peer's clock)"
                    : $"aborted at {fixedAge:0.###} s (state left)");
            }
            else if (sphereStage == SphereStage.Pending)
            {
                sphereStage = SphereStage.Closed;
                sphereOutcome = $"not reached (state left at {fixedAge:0.###} s)";
            }
            // These are repeated here because the sphere may already have been closed, or may
            // never have been live.
            ShowModel();
            StopRise();
            EndChestFlare(0.1f);
            if (cinematicCamera)
            {
                cinematicCamera.Stop($"the transform ended at {fixedAge:0.###} s", -1f);
                cinematicCamera = null;
            }
            if (glow)
            {
                glow.SetGlowFollowingForm(false, 0.65f);
                glowNote += $", off at {fixedAge:0.###} s";
            }
            glow = null;
            // Logged after every close above, so the notes hold their final values.
            LogSphereSummary();

            // The clip, rig and invincibility are released last, after all the visuals are shut
            // down.
            ReleaseHeld(heldAnim, 0.1f);
            heldAnim = default;
            if (swap) swap.ReleaseRig(this);
            ReleaseInvincibility(CinematicGrace);
            base.OnExit();
        }

        private void LogSphereSummary()
        {
            // Logs at most once per state instance.
            if (summaryLogged) return;
            summaryLogged = true;
            string flip = revealDuration <= 0f
                ? $"none (no phase 2; dispel at the phase-1 end {startDuration:0.###} s)"
                : revealStartedAt > 0f ? $"{revealStartedAt:0.###} s" : "not reached";
            string rise = !isAuthority ? "remote (the authority moves him)"
                : !rose ? RiseHeight <= 0f ? "off (RiseHeight 0)" : "none"
                : $"{riseRequested:0.##}/{riseHeight:0.##} m requested over {riseFrom:0.###}-{riseTo:0.###} s, {riseMeasured:0.##} m measured"
                  + (riseSkippedTicks > 0 ? $", {riseSkippedTicks} tick(s) skipped (Body machine busy)" : "");
            string hidden = hiddenAt >= 0f ? $"yes {hiddenAt:0.###}-{shownAt:0.###} s"
                : !SphereHidesModel ? "no (SphereHidesModel off)"
                : !characterModel ? "no (no CharacterModel)"
                : !sphereSpawned ? "no (no sphere)"
                : "no (closed before fully formed)";
            string body = characterBody ? characterBody.name : "<no body>";
            Log.Info($"{body}: transform sphere: start {sphereStartAt:0.###} s (swing {startSwing:0.###} + {SphereStartOffset:0.###}), "
                     + $"flip {flip}, dispel {dispelAt:0.###} s (reveal swing {revealSwing:0.###} + {SphereDispelOffset:0.###}); "
                     + $"{sphereOutcome}; sphere {(sphereSpawned ? "spawned" : "none")}; rise {rise}; "
                     + $"bursts {burstNote}; model hidden {hidden}; glow {glowNote}; chest flare {chestFlareNote}");
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // A raw value cast to the enum sets the minimum priority needed to interrupt this
            // state.
            return (InterruptPriority)9;
        }
    }
}
