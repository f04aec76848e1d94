using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HG;
using HG.BlendableTypes;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Phainon {
	// The stage-entrance cinematic. The body is lifted to the configured height with its model
	// hidden, and then the clip plays. The wings unfurl at the sweep mark and fold at the land
	// mark, and the body rides back down before the release. A FadeIn body only decloaks where
	// it stands. While either runs, the authority engages CinematicHold on the body.
	public class PhainonStageEntrance : PhainonSkillState, ICinematicState {
		internal const string ClipName = "PhainonStageEntrance";
		internal const string WeaponEntry = "WeaponMesh";
		internal const string HandEntry = "HandR";
		internal const string FloatMark = "float";
		internal const string SweepMark = "sweep";
		internal const string DescendMark = "descend";
		internal const string LandMark = "land";
		internal const string ReleaseMark = "release";

		// Fallback marks, used when the clip has no data.
		internal const float FallbackLength = 5.5f;
		internal const float FallbackSweep = 1.2167f;
		internal const float FallbackDescend = 3.5f;
		internal const float FallbackLand = 4.25f;
		internal const float FallbackRelease = 5f;

		// The wing chain roots (the bundle's names).
		internal static readonly string[] WingBoneNames = {
			"PhainonWings_WingInA_01_JNT",
			"PhainonWings_WingLA_01_JNT",
			"PhainonWings_WingLB_01_JNT",
			"PhainonWings_WingRA_01_JNT",
			"PhainonWings_WingRB_01_JNT",
			"PhainonWings_WingRC_01_JNT",
		};

		// Settings.
		public static float DescentStart = 1f;   // when the descent begins
		public static float FadeInDuration = 1f; // a mid-run body fades in inside this; a resumed start uses the remainder
		public static float RevealFade = 0.9f;   // the opening decloak seconds once revealed
		public static float GlowRamp = 1.2f;     // the outline grows from nothing over this long
		public static float GlowStrength = 0.65f; // the outline strength at the end of the ramp
		public static float LandPulse = 0.6f;    // the gold finish on land, seconds
		public static float LandPulseStrength = 1.04f;
		public static float FadeInPulseStrength = 0.78f; // the finish of a fade-in
		public static float CameraUp = 1.5f;     // the pull-back target offset: up ...
		public static float CameraBack = 7f;     // ... and back
		public static float CameraEaseIn = 0.5f; // the pull-back's ease-in seconds
		public static float CameraHold = 1f;     // 0 turns the camera hold off
		public static float WingUnfurl = 0.35f;  // the unfurl's seconds
		public static float WingBack = 1.4f;     // its overshoot (back easing)
		public static float WingFold = 0.3f;     // the fold's seconds from the land mark
		public static float GlintScale = 1f;
		public static float ReleaseCrossfade = 0.5f;
		public static float InterruptCrossfade = 0.25f; // an interrupted clip's crossfade
		public static float AfterInvincibility = 3f;    // the hidden invincibility kept after the cinematic
		public static float CeilingMargin = 0.3f;       // the air kept under a low ceiling
		public static float MaxHeight = 20f;            // a sanity clamp on the config's upper value
		public static float RemoteShowRise = 0.5f;      // the share of the planned height a remote peer waits to see
		public static float RemoteShowCap = 0.4f;       // ... or this many seconds

		// Each peer decides this for itself at enter: Full plays the clip, FadeIn decloaks in
		// place, Wait holds for the master to arrive, Skip ends at once.
		internal enum Mode { Undecided, Skip, Wait, FadeIn, Full }
		/// <summary>
		/// This is shared by every instance and read only by an authority entry.
		/// </summary>
		internal static Mode forcedMode = Mode.Undecided;
		internal static string lastSummary = "none yet";

		// One peer can host several bodies, so the clip time is recorded per body:
		// [body] = { started on this peer's clock, mode, length }. A resumed state starts its clock there.
		static readonly Dictionary<GameObject, (float started, Mode mode, float length)> starts
			= new Dictionary<GameObject, (float started, Mode mode, float length)>();

		Mode mode;
		string reason = "";
		float timeOffset;
		bool resumed;
		// Set at enter.
		string bodyStateAtEnter = "?";
		// The first tick the hold was seen, for the summary line.
		float holdSeenAt = -1f;
		// Set by the Full paths.
		float clipLength = FallbackLength;
		float sweepAt = FallbackSweep;
		float descendAt = FallbackDescend;
		float landAt = FallbackLand;
		float releaseAt = FallbackRelease;
		// The beats, for the summary.
		float revealedAt = -1f;
		float releasedAt = -1f;
		float swordShownAt = -1f;
		string glintNote = "none";
		bool cinematic;
		float diedAt = -1f;
		float cameraReleasedAt = -1f;
		string cameraNote = "off";
		string glowNote = "off (Glow Outline config)";
		Color fadeColor = PhainonGlowOutline.PhainonColor; // ice for Khaslana
		bool summaryLogged;
		int engageFailures;
		string nextStateName;

		AnimRef anim;
		bool clipData;
		CharacterModel characterModel;
		EntityStateMachine bodyMachine;
		bool modelHidden;
		bool landed;
		bool released;
		bool cleanedUp;
		bool diedDuring;
		// The camera's pull-back target overrides, removed at the land mark or the exit with a blend.
		CameraTargetParams cameraParams;
		CameraTargetParams.CameraParamsOverrideHandle pivotHold;
		CameraTargetParams.CameraParamsOverrideHandle pullBack;
		float cameraBasePivot;
		float cameraMaxDrop;
		// The outline for this moment.
		PhainonGlowOutline glow;
		bool glowRamped;
		// The back wings: the baked prop, its chain roots scaled up from near zero by a back ease
		// once the sweep is reached, folded from the land mark, then hidden again.
		Transform wings;
		Transform[] wingBones;
		Vector3[] wingScales;
		bool wingsOurs;
		float wingsStartAt = -1f;
		float wingsFoldAt = -1f;
		float wingsHiddenAt = -1f;
		string wingsNote = "not reached";
		// The anti-gravity hold over the lift, released at the descend mark.
		ICharacterGravityParameterProvider gravityProvider;
		bool gravityHeld;
		float gravityReleasedAt = -1f;
		// The lift and the descent, applied along the clip's clock.
		bool liftPending;
		float plannedHeight;
		float liftHeight;
		float liftMeasured = float.NaN;
		string ceilingNote = "";
		float startY;
		bool descending;
		bool descentDone;
		float descentAmount;
		float descentApplied;
		float landedHeight = float.NaN;
		float remoteStartY;

		// The clip's clock: the state's age plus a resumed offset.
		float T => fixedAge + timeOffset;

		public override void OnEnter() {
			base.OnEnter();
			Transform modelTransform = GetModelTransform();
			characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
			bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
			bodyStateAtEnter = bodyMachine && bodyMachine.state != null ? bodyMachine.state.GetType().Name : "<none>";
			if (bodyMachine && bodyMachine.HasPendingState()) {
				bodyStateAtEnter += " (a state pending)";
			}

			mode = Decide(out reason);
			ResumeOrRecord();
			switch (mode) {
				case Mode.Skip:
					if (isAuthority) {
						outer.SetNextStateToMain();
					}
					LogDecision();
					return;
				case Mode.Wait:
					LogDecision();
					return;
				default:
					cinematic = true;
					HoldInvincibility();
					if (isAuthority) {
						EngageHold();
					}
					if (mode == Mode.FadeIn) {
						BeginFadeIn();
					} else {
						BeginFull();
					}
					LogDecision();
					return;
			}
		}

		Mode Decide(out string why) {
			if (healthComponent && !healthComponent.alive) {
				// A pending bridge mode is dropped here, so it cannot carry over to a later entry.
				forcedMode = Mode.Undecided; // settled right here: no bridge call may linger
				why = "the body is dead";
				return Mode.Skip;
			}
			// A bridge replay forces the mode on the authority.
			if (isAuthority && forcedMode != Mode.Undecided) {
				Mode forced = forcedMode;
				// A forced mode is consumed by the first authority entry that reads it.
				forcedMode = Mode.Undecided;
				why = "bridge replay";
				if (IsKhaslana) {
					fadeColor = PhainonGlowOutline.KhaslanaColor; // ice for Khaslana
				}
				// a forced Full still needs the clip
				if (forced == Mode.Full && !FullAvailable(out string forcedMissing)) {
					why += ", no clip (" + forcedMissing + "): fade-in";
					return Mode.FadeIn;
				}

				// Any forced mode other than Full is played as a fade-in.
				return forced == Mode.Full ? Mode.Full : Mode.FadeIn;
			}
			var master = characterBody ? characterBody.master : null;
			if (!master) {
				why = "no master on this peer yet";
				// On the authority, a missing master ends the entrance. A remote peer waits
				// instead, because the body's sync may arrive before its master.
				return isAuthority ? Mode.Skip : Mode.Wait; // a remote owner's sync can out-run the master
			}

			// An AI copy gets no entrance.
			if (!PhainonMasterState.IsPlayerMaster(master)) {
				why = "AI copy (not a player master): base kit, no entrance";
				return Mode.Skip;
			}

			// Only the stage's first body plays the entrance.
			if (!PhainonEntrance.IsFirstBodyThisStage(master, gameObject, out string writePoint)) {
				why = writePoint;
				return Mode.Skip;
			}

			if (Config.stageEntrance != null && !Config.stageEntrance.Value) {
				why = "Stage Entrance off";
				return Mode.Skip;
			}

			if (PhainonContent.IsKhaslanaActive(master)) {
				why = "the stage started with him as Khaslana: fade-in";
				fadeColor = PhainonGlowOutline.KhaslanaColor;
				return Mode.FadeIn;
			}

			if (!FullAvailable(out string missing)) {
				why = writePoint + "; no clip (" + missing + "): fade-in";
				return Mode.FadeIn;
			}

			why = writePoint;
			return Mode.Full;
		}

		// The clip must be valid, the Khaslana rig not shown, and the live Animator must hold the state.
		bool FullAvailable(out string missing) {
			anim = FormVisuals.Phainon.stageEntrance;
			if (!anim.IsValid) {
				missing = PhainonModel.Applied ? "animPhainon has no StageEntrance (older bundle)" : "no bundle model (Merc placeholder)";
				return false;
			}
			if (KhaslanaRigShown) {
				missing = "the Khaslana rig is on screen";
				return false;
			}
			var animator = GetModelAnimator();
			int layerIndex = animator ? animator.GetLayerIndex(anim.layer) : -1;
			// The state may be registered under its short name or its layer-qualified name, so
			// both are tried.
			if (layerIndex < 0 || (!animator.HasState(layerIndex, Animator.StringToHash(anim.state)) && !animator.HasState(layerIndex, Animator.StringToHash(anim.layer + "." + anim.state)))) {
				missing = "the live Animator lacks " + anim;
				return false;
			}
			missing = "";
			return true;
		}

		void ResumeOrRecord() {
			PruneStarts();
			if (mode != Mode.FadeIn && mode != Mode.Full) {
				return; // Skip and Wait carry nothing
			}

			float now = Time.fixedTime;
			// Only a remote peer resumes, and only while the recorded run is still inside its
			// length. The authority always starts a fresh record.
			if (!isAuthority && starts.TryGetValue(gameObject, out var recorded) && now - recorded.started < recorded.length) {
				timeOffset = now - recorded.started; // resume the body's sequence: a join mid-game
				// The recorded mode only replaces this peer's decision when it was a played mode.
				if (recorded.mode == Mode.Full || recorded.mode == Mode.FadeIn) {
					// the recorded mode replaces this peer's decision
					mode = recorded.mode;
				}
				resumed = true;
				reason += string.Format(" (resumed at {0:0.###} s: the replicated state replaced this peer's copy)", timeOffset);
			} else {
				// The length is provisional. A FadeIn run counts as live for FadeInDuration +
				// 0.25, which is 1.25 s with the defaults. For Full, BeginFull replaces the length
				// once the marks are known.
				starts[gameObject] = (now, mode, mode == Mode.Full ? FallbackLength : FadeInDuration + 0.25f); // replaced: the new run starts fresh
			}
		}

		// Drops the entries of destroyed bodies.
		static void PruneStarts() {
			if (starts.Count == 0) {
				return;
			}

			// Dead keys are collected first, because removing from the dictionary while
			// enumerating its keys would throw.
			var dead = new List<GameObject>();
			foreach (var body in starts.Keys) {
				// Unity's bool test is false for destroyed objects, so their entries are found
				// even though the key reference remains.
				if (!body) {
					dead.Add(body); // destroyed (or mid-destruction) bodies
				}
			}
			foreach (var body in dead) {
				starts.Remove(body);
			}
		}

		// ---- the entrances ----

		void BeginFadeIn() {
			// The decloak gets what is left of FadeInDuration, but at least 0.05 s. A peer resumed
			// at 0.4 s fades over 0.6 s.
			float window = Mathf.Max(0.05f, FadeInDuration - timeOffset);
			// the decloak over the remaining window
			if (characterModel) {
				TeleportOutController.AddTPOutEffect(characterModel, 1f, 0f, window);
			}
			if (!resumed) { // a resumed state is not a new appearance
				// the stage's own teleport effect and sound, at the body
				var appearance = Run.instance ? Run.instance.GetTeleportEffectPrefab(gameObject) : null;
				if (appearance) {
					EffectManager.SimpleEffect(appearance, transform.position, Quaternion.identity, false);
				}
				if (!string.IsNullOrEmpty(EntityStates.SpawnTeleporterState.soundString)) {
					Util.PlaySound(EntityStates.SpawnTeleporterState.soundString, gameObject);
				}
			}

			glow = PhainonGlowOutline.ForMoment(characterBody);
			if (glow) {
				glow.Pulse(window + 0.3f, fadeColor, FadeInPulseStrength); // the finish at the decloak's end (ice for Khaslana)
				glowNote = string.Format("pulse {0} {1:0.##} s", fadeColor == PhainonGlowOutline.KhaslanaColor ? "ice" : "gold", window + 0.3f);
			}

			revealedAt = timeOffset;
		}

		void BeginFull() {
			if (ClipData.TryGet(ClipName, out var clip) && clip.length > 0f) {
				clipData = true;
				clipLength = clip.length;
				sweepAt = clip.HitTime(SweepMark, FallbackSweep);
				descendAt = clip.HitTime(DescendMark, FallbackDescend);
				landAt = clip.HitTime(LandMark, FallbackLand);
				releaseAt = clip.HitTime(ReleaseMark, FallbackRelease);
			}

			// An existing start is kept, so a resumed peer's clock still lines up with the first
			// record. The length becomes releaseAt + 0.5, which is 5.5 s with the fallback marks.
			starts[gameObject] = (starts.TryGetValue(gameObject, out var recorded) ? recorded.started : Time.fixedTime, Mode.Full, releaseAt + 0.5f);

			if (!anim.IsValid) {
				anim = FormVisuals.Phainon.stageEntrance; // the acceptance in Decide proved validity
			}

			HideWeapon(WeaponEntry);
			PrepareWings();
			PlayClip(timeOffset);

			glow = PhainonGlowOutline.ForMoment(characterBody);
			if (glow) {
				glowNote = "gold";
			}

			// A resumed clip skips the hide, the lift, the gravity hold and the camera, because
			// those belong to the owner's start.
			if (timeOffset > 0f) {
				revealedAt = timeOffset; // a resumed clip is already shown
				return;
			}

			HideModel();
			if (isAuthority) {
				startY = transform.position.y;
				HoldGravity();
				liftPending = true; // the lift waits for the first tick
				HoldCamera();
			} else {
				// a remote peer measures the owner's rise from here
				remoteStartY = transform.position.y;
			}
		}

		void PlayClip(float atTime) {
			var animator = GetModelAnimator();
			int layerIndex = animator && anim.IsValid ? animator.GetLayerIndex(anim.layer) : -1;
			if (layerIndex < 0) {
				return;
			}

			if (!string.IsNullOrEmpty(anim.rateParam)) {
				animator.SetFloat(anim.rateParam, 1f);
			}

			animator.speed = 1f;
			// The clip starts at a normalized time. At 2.75 s into a 5.5 s clip it starts halfway.
			// The 0.01 floor guards against a zero length.
			animator.Play(anim.state, layerIndex, Mathf.Clamp01(atTime / Mathf.Max(0.01f, clipLength)));
		}

		// ---- the cinematic, on the fixed tick ----

		public override void FixedUpdate() {
			// Read before base.FixedUpdate advances fixedAge, so this is the previous tick's clock
			// and TickDescent spends exactly the slice between the two ticks.
			float previous = T;
			base.FixedUpdate();
			// This also returns after Cleanup, which clears cinematic, so a dead or finished body
			// does nothing more here.
			if (!cinematic) {
				return; // a Skip or a Wait
			}

			float t = T;
			// A body that dies mid-cinematic cleans up at once and is left to its own handling.
			if (healthComponent && !healthComponent.alive) {
				diedDuring = true;
				diedAt = t;
				Cleanup();
				if (isAuthority) {
					outer.SetNextStateToMain();
				}

				return;
			}

			// the authority re-announces the hold each tick
			if (isAuthority && !released) {
				// The hold is re-engaged every tick until the release, and each refusal is
				// counted.
				EngageHold();
			}

			// the first time the hold is seen on this body: the summary's "held from X"
			if (holdSeenAt < 0f && bodyMachine && bodyMachine.state is CinematicHold) {
				holdSeenAt = t;
			}

			if (mode == Mode.FadeIn) {
				// no hide, no lift, no clip: the decloak alone
				if (isAuthority && t >= FadeInDuration) {
					released = true;
					releasedAt = t;
					outer.SetNextStateToMain();
				}

				return;
			}

			// The lift runs on the first tick after enter.
			if (isAuthority && liftPending) {
				liftPending = false;
				Lift();
			}

			UpdateCamera();

			// the model shows once the lift is done (authority) or the rise is seen (remote)
			if (modelHidden && ReadyToReveal(t)) {
				Reveal(t);
			}

			if (isAuthority) {
				TickDescent(previous, t);
				if (t < descendAt && characterMotor) {
					// Velocity is cleared every tick until the descend mark. Height changes only
					// through the teleport and the root-motion drop.
					characterMotor.velocity = Vector3.zero;
				}

				// the descend mark hands the height back to gravity
				if (gravityHeld && t >= descendAt) {
					ReleaseGravity();
					gravityReleasedAt = t;
				}
			}

			if (wingsStartAt < 0f && t >= sweepAt) {
				StartWings(t);
			}

			if (!landed && t >= landAt) {
				Land(t);
			}

			// The release runs on every peer so each one ends the held clip. Only the authority
			// changes state.
			if (!released && t >= releaseAt) {
				Release(ReleaseCrossfade);
				releasedAt = t;
				if (isAuthority) {
					outer.SetNextStateToMain();
				}
			}

			// This exits anyway a second past the clip's length, in case the release mark was
			// never reached.
			if (isAuthority && t >= clipLength + 1f) {
				outer.SetNextStateToMain();
			}
		}

		// The outline turns on at the reveal and strengthens from nothing over GlowRamp.
		public override void Update() {
			base.Update();
			if (!cinematic || mode != Mode.Full) {
				return;
			}

			// This uses the frame age, not the fixed age, so the glow and the wings move every
			// frame.
			float t = age + timeOffset;
			UpdateCamera();
			if (glow && revealedAt >= 0f && !landed && !glowRamped) {
				float ramp = GlowRamp > 0f ? Mathf.Clamp01((t - revealedAt) / GlowRamp) : 1f;
				glow.SetGlow(true, PhainonGlowOutline.PhainonColor, GlowStrength * Mathf.SmoothStep(0f, 1f, ramp));
				// Once the ramp reaches full strength, the glow is no longer rewritten.
				glowRamped = ramp >= 1f;
			}

			TickWings(t);
		}

		// Refused holds are counted for the summary, not logged.
		void EngageHold() {
			if (!CinematicHold.Engage(gameObject, true)) {
				engageFailures++;
			}
		}

		void HideModel() {
			if (modelHidden || !characterModel) {
				return;
			}
			// invisibilityCount is a counter. modelHidden guarantees exactly one increment and one
			// matching decrement.
			characterModel.invisibilityCount++;
			modelHidden = true;
		}

		void ShowModel() {
			if (!modelHidden) {
				return;
			}
			modelHidden = false;
			if (characterModel) {
				characterModel.invisibilityCount--;
			}
		}

		bool ReadyToReveal(float t) {
			if (isAuthority) {
				return !liftPending;
			}

			// A remote peer shows the body once it has seen enough of the owner's rise, or at the cap.
			float planned = Config.stageEntranceHeight != null ? Mathf.Clamp(Config.stageEntranceHeight.Value, 0f, MaxHeight) : 0f;
			// With a 6 m height, a remote peer shows the body after 3 m of rise, or at 0.4 s on
			// the clip's clock, whichever comes first.
			return transform.position.y - remoteStartY >= planned * RemoteShowRise || t >= RemoteShowCap;
		}

		void Reveal(float t) {
			ShowModel();
			revealedAt = t;
			if (characterModel) {
				TeleportOutController.AddTPOutEffect(characterModel, 1f, 0f, RevealFade);
			}
		}

		void HoldGravity() {
			if (gravityHeld) {
				return;
			}

			gravityProvider = GetComponent<ICharacterGravityParameterProvider>();
			if (gravityProvider == null) {
				return;
			}

			var parameters = gravityProvider.gravityParameters;
			// The granter count is a counter too. gravityHeld pairs this increment with the single
			// decrement in ReleaseGravity.
			parameters.channeledAntiGravityGranterCount++;
			gravityProvider.gravityParameters = parameters;
			gravityHeld = true;
		}

		void ReleaseGravity() {
			if (!gravityHeld) {
				return;
			}

			gravityHeld = false;
			if (gravityProvider != null && characterMotor) { // the movement component may already be destroyed
				var parameters = gravityProvider.gravityParameters;
				parameters.channeledAntiGravityGranterCount--;
				gravityProvider.gravityParameters = parameters;
			}
		}

		void Lift() {
			plannedHeight = Config.stageEntranceHeight != null ? Mathf.Clamp(Config.stageEntranceHeight.Value, 0f, MaxHeight) : 0f;
			liftHeight = CeilingClamp(plannedHeight, out ceilingNote);
			if (liftHeight > 0.01f && characterMotor) {
				// The unground comes before the teleport, so the motor does not snap the body back
				// to the ground on the next update.
				characterMotor.Motor.ForceUnground();
				TeleportHelper.TeleportGameObject(gameObject, transform.position + Vector3.up * liftHeight);
				characterMotor.velocity = Vector3.zero;
			}

			liftMeasured = transform.position.y - startY; // metres, for the summary
		}

		// The headroom above the capsule's top, cast with a sphere of 0.9 of its radius. Returns
		// the height, clamped to leave CeilingMargin under a closer ceiling.
		float CeilingClamp(float height, out string note) {
			note = "no ceiling";
			if (height <= 0f) {
				note = "height 0";
				return 0f;
			}

			CapsuleCollider capsule = GetComponent<CapsuleCollider>();
			float radius;
			Vector3 center;
			if (capsule) {
				Transform tf = capsule.transform; // the collider's own transform carries the scale
				float scale = Mathf.Max(tf.lossyScale.x, tf.lossyScale.z);
				radius = capsule.radius * scale;
				// This raises the start to the centre of the capsule's top hemisphere, half the
				// scaled height less the radius. A 2 m capsule of radius 0.5 at scale 1 starts 0.5
				// m above its centre.
				center = tf.TransformPoint(capsule.center) + Vector3.up * Mathf.Max(0f, capsule.height * tf.lossyScale.y * 0.5f - radius);
			} else {
				radius = characterBody ? characterBody.radius : 0.5f;
				center = characterBody ? characterBody.corePosition : transform.position;
			}

			float castRadius = radius * 0.9f;
			// The cast reaches height + CeilingMargin, so a ceiling just beyond the planned height
			// still gets its margin. A 6 m lift with a hit at 4 m becomes 3.7 m.
			if (Physics.SphereCast(center, castRadius, Vector3.up, out RaycastHit hit, height + CeilingMargin, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
				float ceiling = Mathf.Max(0f, hit.distance - CeilingMargin);
				note = string.Format("ceiling {0:0.##} m above the capsule ({1}): {2:0.##} m", hit.distance, hit.collider.name, ceiling);
				return Mathf.Min(height, ceiling);
			}

			return height;
		}

		// The ride down: the height above ground, measured at DescentStart, is spent along the
		// eased curve up to the descend mark, through root motion.
		void TickDescent(float previous, float t) {
			if (descentDone || !characterMotor) {
				return;
			}

			// The slice starts no earlier than DescentStart, so the first tick past it does not
			// count time from before the descent.
			float from = Mathf.Max(previous, DescentStart);
			float until = Mathf.Min(t, descendAt);
			if (!descending) {
				if (t < DescentStart) {
					return;
				}

				descending = true;
				// Measured once, on the first tick at or past DescentStart. Later ticks spend this
				// fixed amount and do not re-measure.
				descentAmount = HeightAboveGround();
			}

			if (until > from && descentAmount > 0f) {
				// Each tick drops the growth of the eased curve over its slice, capped by what is
				// left, so the total never exceeds descentAmount. With DescentStart 1, descendAt
				// 3.5 and 10 m measured, the curve is at 0.5 at 2.25 s, so 5 m has been spent by
				// then.
				float drop = Mathf.Min((DescentProgress(until) - DescentProgress(from)) * descentAmount, descentAmount - descentApplied);
				if (drop > 0f) {
					characterMotor.velocity = Vector3.zero;
					characterMotor.rootMotion += Vector3.down * drop;
					descentApplied += drop;
				}
			}

			if (t >= descendAt) {
				descentDone = true;
				landedHeight = HeightAboveGround();
			}
		}

		// Ease-in-out (smoothstep): the fall starts slow and ends slow.
		float DescentProgress(float t) {
			float span = descendAt - DescentStart;
			float linear = span > 0f ? Mathf.Clamp01((t - DescentStart) / span) : 1f;
			// Smoothstep gives 0 at DescentStart, 1 at descendAt and 0.5 halfway. It is also 1
			// when the span is zero or negative.
			return linear * linear * (3f - 2f * linear);
		}

		// The feet's height above the world, or the climb since the start when nothing is below.
		float HeightAboveGround() {
			Vector3 feet = characterBody ? characterBody.footPosition : transform.position;
			// The ray starts 0.1 m above the feet, so ground the feet rest on is still hit. It
			// reaches 10 m beyond the lift.
			if (Physics.Raycast(feet + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, liftHeight + 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
				return Mathf.Max(0f, feet.y - hit.point.y);
			}

			// With no ground below, the climb since startY stands in for the height.
			return Mathf.Max(0f, transform.position.y - startY);
		}

		// ---- wings ----

		void PrepareWings() {
			wings = FindModelChild("PhainonWings");
			if (!wings) {
				wingsNote = "no PhainonWings prop";
				return;
			}
			if (wings.gameObject.activeSelf) {
				// Active already (another state enabled it): left alone.
				wingsNote = "prop already active (another state): left alone";
				// Clearing wings means this state never rescales or hides a prop it did not turn
				// on.
				wings = null;
				return;
			}
			var found = new List<Transform>();
			foreach (string boneName in WingBoneNames) {
				Transform bone = Prefabs.FindDeep(wings, boneName);
				if (bone) {
					found.Add(bone);
				}
			}
			wingBones = found.ToArray();
			wingScales = new Vector3[wingBones.Length];
			for (int i = 0; i < wingBones.Length; i++) {
				// The scales as found are the full size. SetWingScale multiplies them, so 1
				// restores them exactly.
				wingScales[i] = wingBones[i].localScale;
			}
			wingsNote = string.Format("ready ({0}/{1} chain roots)", wingBones.Length, WingBoneNames.Length);
		}

		void StartWings(float t) {
			wingsStartAt = t;
			if (!wings || wingBones == null || wingBones.Length == 0) {
				return;
			}
			// The bones are set near shut before the prop is activated, so no frame shows them at
			// full size.
			SetWingScale(0.01f);
			wings.gameObject.SetActive(true);
			wingsOurs = true;
			wingsNote = string.Format("unfurled at {0:0.###} s", t);
		}

		// The unfurl: a back ease from the shut scale to full per chain root; from the land
		// mark, the fold back to the shut scale, then the prop hidden.
		void TickWings(float t) {
			if (!wingsOurs || !wings) {
				return;
			}

			if (wingsFoldAt >= 0f) {
				float foldt = WingFold > 0f ? Mathf.Clamp01((t - wingsFoldAt) / WingFold) : 1f;
				if (foldt >= 1f) {
					RestoreWings();
					wingsHiddenAt = t;
					return;
				}

				// The squared progress makes the fold start slowly. Halfway through it, the scale
				// is about 0.75.
				SetWingScale(Mathf.Lerp(1f, 0.01f, foldt * foldt));
				return;
			}

			float x = WingUnfurl > 0f ? Mathf.Clamp01((t - wingsStartAt) / WingUnfurl) : 1f;
			// The unclamped lerp keeps the back ease's overshoot. With WingBack 1.4 the scale
			// peaks near 1.07 of full at about 0.61 of the unfurl, then settles at 1.
			SetWingScale(Mathf.LerpUnclamped(0.01f, 1f, EaseOutBack(x)));
		}

		static float EaseOutBack(float x) {
			const float c1 = 1.0f;
			float a = WingBack;
			float b = a + c1;
			float p = x - 1f;
			// This is 0 at x = 0 and 1 at x = 1 for any WingBack. Larger values overshoot further.
			return 1f + b * p * p * p + a * p * p;
		}

		void SetWingScale(float k) {
			if (wingBones == null) {
				return;
			}
			for (int i = 0; i < wingBones.Length; i++) {
				if (wingBones[i]) {
					wingBones[i].localScale = wingScales[i] * k;
				}
			}
		}

		// The restore: the chain scales back to their own, the prop hidden. Idempotent: the
		// fold's end and Cleanup both call it.
		void RestoreWings() {
			if (!wingsOurs) {
				return;
			}
			wingsOurs = false;
			SetWingScale(1f);
			if (wings) {
				wings.gameObject.SetActive(false);
			}
		}

		// ---- the landing: the sword's visibility knob is the clip's own; the glint is ours ----

		void Land(float t) {
			landed = true;
			RestoreWeapon();
			swordShownAt = t;
			var sword = FindModelChild(WeaponEntry);
			if (sword && sword.gameObject.activeInHierarchy) {
				Glint();
			} else {
				glintNote = "none (sword sheathed)";
			}

			if (glow) {
				glow.SetGlow(false, PhainonGlowOutline.PhainonColor, 0f);
				glow.Pulse(LandPulse, PhainonGlowOutline.PhainonColor, LandPulseStrength); // the finish: full gold, then off
				glowNote += string.Format(", off with a {0:0.##} s pulse at {1:0.###} s", LandPulse, t);
			}

			if (wingsOurs) {
				wingsFoldAt = t;
				wingsNote += string.Format(", fold from {0:0.###} s", t);
			}

			// The camera eases back over the time left to the release.
			ReleaseCamera(Mathf.Max(0.1f, releaseAt - t), LandMark);
		}

		// The blade's sparkle on arrival.
		void Glint() {
			glintNote = SwordSheath.SpawnGlint(GetModelTransform(), characterBody ? characterBody.corePosition : transform.position, "Stage entrance glint");
		}

		// ---- the release and the exits ----

		void Release(float crossfade) {
			released = true;
			ReleaseHeld(anim, crossfade);
		}

		public override void OnExit() {
			if (cinematic) {
				Cleanup(); // restores and releases, whatever the exit
			}
			base.OnExit();
		}

		void Cleanup() {
			if (cleanedUp) {
				return;
			}

			cleanedUp = true;
			// This is taken before Release sets released, so the summary still reports a cut-short
			// run.
			bool interrupted = !released;
			if (mode == Mode.Full && !released) {
				if (diedDuring) {
					// A dead body is marked released without ReleaseHeld, so no crossfade is
					// started on it.
					released = true; // a dead body owns nothing: no held clip
				} else {
					Release(InterruptCrossfade); // a real exit (stun, destruction, ...)
				}
			}

			ShowModel();
			RestoreWeapon();
			RestoreWings();
			// A graceful end keeps what the land pulse already left.
			if (glow && (!landed || diedDuring)) {
				glow.SetGlow(false, PhainonGlowOutline.PhainonColor, 0f);
				if (mode == Mode.Full && !landed) {
					glowNote += string.Format(", off at {0:0.###} s (left early)", T);
				}
			}

			glow = null;
			// A dead body's camera is released at once.
			ReleaseCamera(diedDuring ? 0f : 0.3f, "exit");
			ReleaseGravity();
			// This runs before the summary and applies on every exit path.
			ReleaseInvincibility(0f);
			// Server only: a short hidden invincibility after the cinematic.
			if (NetworkServer.active && characterBody && healthComponent && healthComponent.alive && AfterInvincibility > 0f) {
				characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, AfterInvincibility);
			}

			LogSummary(interrupted);
			cinematic = false;
		}

		// The pull-back: a pivot hold that follows the lift, and an ideal position up and back,
		// owned by this state and removed at the land mark or the exit.
		void HoldCamera() {
			cameraParams = base.cameraTargetParams;
			if (CameraHold <= 0f || !cameraParams) {
				cameraNote = CameraHold <= 0f ? "off (CameraHold 0)" : "no CameraTargetParams";
				cameraParams = null;
				return;
			}

			var cameraBaseParams = default(CharacterCameraParamsData);
			cameraParams.CalcParams(ref cameraBaseParams);
			cameraBasePivot = cameraBaseParams.pivotVerticalOffset.value;
			var pivotData = new CharacterCameraParamsData {
				pivotVerticalOffset = new BlendableFloat { value = cameraBasePivot, alpha = 1f }
			};
			// The override starts with no transition at the base pivot, so nothing moves until the
			// lift happens. UpdateCamera then edits its target in place.
			pivotHold = cameraParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest {
				cameraParamsData = pivotData,
				priority = 10f
			}, 0f);
			Vector3 basePos = cameraBaseParams.idealLocalCameraPos.value;
			var backAndUp = new CharacterCameraParamsData {
				idealLocalCameraPos = new BlendableVector3 { value = basePos + new Vector3(0f, CameraUp, -CameraBack), alpha = 1f }
			};
			pullBack = cameraParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest {
				cameraParamsData = backAndUp,
				priority = 10f
			}, CameraEaseIn);
			cameraNote = string.Format("held (pivot offset {0:0.##}, ideal {1} + up {2:0.##} back {3:0.##})", cameraBasePivot, basePos, CameraUp, CameraBack);
		}

		void UpdateCamera() {
			if (!cameraParams || !pivotHold.isValid) {
				return;
			}

			float drop = Mathf.Max(0f, transform.position.y - startY); // the applied lift, at any of its clock's times
			cameraMaxDrop = Mathf.Max(cameraMaxDrop, drop);
			// The pivot drops by as much as the body has risen, so the camera's pivot stays at the
			// pre-lift height in the world. After a 6 m lift, a base offset of 1.6 becomes -4.4.
			pivotHold.target.cameraParamsData.pivotVerticalOffset.value = cameraBasePivot - drop;
		}

		void ReleaseCamera(float transition, string when) {
			if (!cameraParams) {
				return;
			}

			if (pivotHold.isValid) {
				UpdateCamera(); // one last update before the blend back
				cameraParams.RemoveParamsOverride(pivotHold, transition);
				// Cleared handles read as invalid, so a second release, such as the land mark
				// followed by the exit, removes nothing twice.
				pivotHold = default;
			}

			if (pullBack.isValid) {
				cameraParams.RemoveParamsOverride(pullBack, transition);
				pullBack = default;
			}

			// Only the first release is noted. The exit after a land-mark release adds nothing.
			if (cameraReleasedAt < 0f) {
				cameraReleasedAt = T;
				cameraNote += string.Format(", lift cancelled up to {0:0.##} m, released at {1:0.###} s ({2}, {3:0.##} s blend)", cameraMaxDrop, T, when, transition);
			}

			cameraParams = null;
		}

		public override InterruptPriority GetMinimumInterruptPriority() {
			return (InterruptPriority)9;
		}

		public override void ModifyNextState(EntityState nextState) {
			base.ModifyNextState(nextState);
			nextStateName = nextState?.GetType().Name;
		}

		// ---- diagnostics ----

		string PeerNote() {
			return (NetworkServer.active ? (NetworkClient.active ? "host" : "server") : "client") + ", " + (isAuthority ? "authority" : "remote");
		}

		void LogDecision() {
			string name = characterBody ? characterBody.name : "<no body>";
			Log.Info(string.Format("Entrance: {0} ({1}): {2}: {3}; Body machine at enter {4}", name, PeerNote(), mode, reason, bodyStateAtEnter) + (mode == Mode.Full ? string.Format("; clip {0} {1:0.###} s, sweep {2:0.###}, ", clipData ? "data" : "fallback marks", clipLength, sweepAt) + string.Format("descend {0:0.###}, land {1:0.###}, release {2:0.###}; wings {3}", descendAt, landAt, releaseAt, wingsNote) : ""));
		}

		// FadeIn gets its own short line; Full logs the whole sequence.
		void LogSummary(bool interrupted) {
			if (summaryLogged) {
				return;
			}

			summaryLogged = true;
			string name = characterBody ? characterBody.name : "<no body>";
			string ending = diedDuring ? string.Format("the body died at {0:0.###} s: cleaned up at once", diedAt) : outer.destroying ? "body destroyed" : interrupted ? "interrupted by " + (nextStateName ?? "?") : "normal";
			string holding = holdSeenAt >= 0f ? string.Format("held from {0:0.###} s", holdSeenAt) : isAuthority ? "never seen held" : "remote";
			if (engageFailures > 0) {
				holding += string.Format(", {0} engage refusal(s)", engageFailures);
			}

			string line;
			if (mode == Mode.FadeIn) {
				line = string.Format("Entrance: {0} ({1}): FadeIn ended at {2:0.###} s ({3}); glow {4}; {5}", name, PeerNote(), T, ending, glowNote, holding);
			} else {
				// a remote peer only reports the rise it saw
				string remote = isAuthority
					? string.Format("lift {0:0.##}/{1:0.##} m ({2}), measured {3:0.##} m; descent ", liftHeight, plannedHeight, ceilingNote, liftMeasured) + string.Format("{0:0.##}/{1:0.##} m over {2:0.###}-{3:0.###} s, ", descentApplied, descentAmount, DescentStart, descendAt) + (float.IsNaN(landedHeight) ? "not finished" : string.Format("{0:0.###} m above ground at the descend mark", landedHeight)) + "; gravity back " + (gravityReleasedAt >= 0f ? string.Format("at {0:0.###} s", gravityReleasedAt) : "on exit")
					: string.Format("remote (synced; rose {0:0.##} m net)", transform.position.y - remoteStartY);
				line = string.Format("Entrance: {0} ({1}): Full ended at {2:0.###} s ({3}){4}; ", name, PeerNote(), T, ending, resumed ? string.Format(", resumed at {0:0.###} s", timeOffset) : "")
					+ "shown " + (revealedAt >= 0f ? string.Format("at {0:0.###} s", revealedAt) : "never") + "; "
					+ remote
					+ "; wings " + wingsNote + (wingsHiddenAt >= 0f ? string.Format(", hidden at {0:0.###} s", wingsHiddenAt) : "")
					+ "; sword " + (swordShownAt >= 0f ? string.Format("shown at {0:0.###} s", swordShownAt) : "restored on exit") + ", glint " + glintNote
					+ "; glow " + glowNote
					+ "; released " + (releasedAt >= 0f ? string.Format("at {0:0.###} s", releasedAt) : "on exit")
					+ "; camera " + (isAuthority ? cameraNote : "remote (not this peer's camera)")
					+ "; " + holding;
			}

			lastSummary = line;
			Log.Info(line);
		}
	}
}
