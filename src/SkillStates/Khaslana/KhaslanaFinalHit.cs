using System.Text;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Khaslana
{
	// Khaslana's Final Hit. It holds a red-graded camera across the swing and adds a black
	// beat. A red flare grows in his right hand until the strike frame. Floor cubes are shown
	// when cinematic effects are on. One hit lands on the strike frame, and the form reverts
	// when the clip ends.
	public class KhaslanaFinalHit : PhainonSkillState, ICinematicState
	{
		[SerializeField] public static float duration = 2.5f;
		[SerializeField] public static float hitTime = 1.2f;

		// Damage coefficient, from the config.
		public static float damageCoefficient => Config.finalHitDamage.Value;

		/// <summary>
		/// Clip times are divided by this, so the attack runs at twice clip speed; the camera gets
		/// the same rate so the two stay in step.
		/// </summary>
		internal const float Rate = 2f;

		// Clearance over the cast floor while the camera holds.
		internal static float CameraClearance = 1f;

		bool hasHit;
		bool hasReverted;
		float stateDuration;
		float stateHitTime;
		AnimRef anim;

		KhaslanaSwapController swap;
		CinematicCamera cinematicCamera;
		bool blackDone;

		// Notes for the world-fx log line written on exit.
		string cubesNote = "none";
		string handNote = "not reached";
		bool worldFx;

		CinematicCubes cubes;
		bool closeShown;

		FlareBillboard handFlare;
		bool handFlareDone;
		bool worldLogged;

		public override void OnEnter()
		{
			base.OnEnter();

			HoldInvincibility();

			if (isAuthority)
			{
				// god mode through the attack, holding momentum and facing.
				CinematicHold.Engage(gameObject, true);
				CinematicHold.StopMomentum(characterMotor);
				CinematicHold.FreezeFacing(characterDirection, GetType().Name);
			}

			if (NetworkServer.active)
			{
				var data = characterBody.master ? PhainonMasterState.GetData(characterBody.master) : null;
				if (data) data.finalHitEntered = true;
			}
			swap = SwapController;
			if (swap) swap.HoldRig(this, true);

			var def = FormVisuals.Khaslana;
			anim = def.finalHit;
			var timing = def.Timing(anim);
			if (timing != null)
			{
				// The canon strike frame is the clip's 'hit' event; the raw length stays
				// the fallback.
				stateDuration = timing.length / Rate;
				// Clamping to the clip length keeps stateHitTime at or below stateDuration, so the
				// hit always comes before the revert. For example, a 'hit' event at 3.0 s in a 2.4
				// s clip gives 2.4 / 2 = 1.2 s.
				stateHitTime = Mathf.Min(timing.HitTime("hit", hitTime), timing.length) / Rate;

				PlayAnim(anim, stateDuration, 0.05f);
				HideWeaponIfClipSays(timing, "KhaslanaWeaponMesh");

				cinematicCamera = CinematicCamera.For(characterBody);
				var animator = GetModelAnimator();
				// If Play fails, the camera is dropped, so every later grade, flash and speed-line
				// call is skipped.
				if (cinematicCamera
				    && !cinematicCamera.Play("Final Hit", animator ? animator.transform : null, 0f, Rate,
				           CameraClearance, new[] { "FinalHitGround", "FinalHitClose" }))
				    cinematicCamera = null;

				// the red grade from the first frame
				if (cinematicCamera) cinematicCamera.Grade(CinematicLook.Red, CinematicFx.FinalHitGradeIn);

				// the floor cubes, when cinematic effects are on
				worldFx = Config.cinematicEffects.Value;
				if (worldFx)
				{
					var floor = CinematicCamera.ProbeFloor(characterBody, out var onGround);
					cubes = CinematicCubes.Spawn(characterBody, floor, CinematicFx.FlatFacing(characterBody));
					cubesNote = cubes
						? $"cubes {cubes.GroundCount}+{cubes.CloseCount} on the {(onGround ? "floor" : "virtual floor")} at {floor:0.##}, floor light"
						: "cubes none (no material)";
				}
			}
			else
			{
				// Without clip timing, the fixed values apply: 2.5 / 2 = 1.25 s in all, with the
				// hit at 1.2 / 2 = 0.6 s.
				stateDuration = duration / Rate;
				stateHitTime = hitTime / Rate;

				PlayAnim(anim, stateHitTime, 0.05f);
			}

			PlayLongCue("Play_Phainon_FinalHit", stateDuration);
			PhainonVoice.Skill(gameObject, VoiceCue.FinalHit);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// the black beat
			if (cinematicCamera && !blackDone && fixedAge >= CinematicFx.FinalHitBlackAt)
			{
				blackDone = true;
				cinematicCamera.Flash(Color.black, CinematicFx.FinalHitBlackPeak, CinematicFx.FinalHitBlackRamp,
				    CinematicFx.FinalHitBlackHold, CinematicFx.FinalHitBlackFade);
			}

			// the close cubes show with the black beat
			if (cubes && !closeShown && fixedAge >= CinematicFx.FinalHitBlackAt)
			{
				closeShown = true;
				cubes.ShowClose();
			}

			TickHandFlare();

			// This must run before the revert check. On a frame where both are due, the damage
			// still sees Khaslana active and keeps the Eidolon factor.
			if (!hasHit && fixedAge >= stateHitTime)
			{
				hasHit = true;
				PlayHitEffect();
				EndWorldFx(true);
				if (cinematicCamera)
				{
					// the red lets go of the screen, the flash takes the blow
					cinematicCamera.GradeOut(CinematicFx.HitGradeOut);
					cinematicCamera.Flash(CinematicFx.HitFlashColor, CinematicFx.HitFlashPeak,
					    CinematicFx.HitFlashRamp, CinematicFx.HitFlashHold, CinematicFx.HitFlashFade, CinematicFx.HitFlashHdr);
					cinematicCamera.SpeedLines(CinematicFx.HitLinesTint, CinematicFx.LinesDuration);
				}
				if (NetworkServer.active) FireHitServer();
			}

			if (NetworkServer.active && !hasReverted && fixedAge >= stateDuration)
			{
				hasReverted = true;
				RevertServer();
			}

			// Only the authority changes state. The server reverts on its own check above, whether
			// or not the authority has moved on.
			if (isAuthority && fixedAge >= stateDuration)
				outer.SetNextState(new PhainonFormEnd());
		}

		public override void OnExit()
		{
			// Interrupted before the hit: still fire and revert.
			if (NetworkServer.active && !hasReverted)
			{
				if (!hasHit)
				{
					hasHit = true;
					FireHitServer();
				}
				hasReverted = true;
				RevertServer();
			}

			ReleaseHeld(anim);
			RestoreWeapon();

			// After the hit, handFlare and cubes are already null, so this only fades them when
			// the state exits early.
			EndWorldFx(false);
			if (worldFx && !worldLogged)
			{
				worldLogged = true;
				Log.Info($"{(characterBody ? characterBody.name : "<no body>")}: Final Hit world fx: {cubesNote}; hand flare {handNote}");
			}

			if (cinematicCamera)
			{
				cinematicCamera.Stop($"the Final Hit ended at {fixedAge:0.###} s");
				cinematicCamera = null;
			}
			if (swap) swap.ReleaseRig(this);
			ReleaseInvincibility();
			base.OnExit();
		}

		// The red flare in his right hand: it appears once, rides the hand, and grows in size
		// and light until the strike frame.
		void TickHandFlare()
		{
			// Runs once at most; it never spawns after the hit. EndWorldFx also sets
			// handFlareDone, so a hit that lands first stops any late spawn.
			if (!worldFx || handFlareDone || hasHit || fixedAge < CinematicFx.HandFlareAt) return;
			handFlareDone = true;

			var hand = CinematicFx.ModelChild(characterBody, "HandR");
			handFlare = FlareBillboard.Spawn("PhainonHandFlare", CinematicFx.RedFlare, CinematicFx.HandFlareTint,
				hand ? hand.position : characterBody.corePosition, CinematicFx.HandFlareSizeFrom,
				CinematicFx.FlareSpin, CinematicFx.HandFlareLightColor, CinematicFx.HandFlareLightRange);
			if (!handFlare)
			{
				handNote = "none (no flare material)";
				return;
			}

			handFlare.Follow(hand, Vector3.zero, CinematicFx.HandFlarePull);
			// The 0.05 s floor keeps the grow time positive when the flare starts at or past the
			// hit time.
			var left = Mathf.Max(0.05f, stateHitTime - fixedAge);
			handFlare.SizeTo(CinematicFx.HandFlareSizeTo, left);
			handFlare.LightTo(CinematicFx.HandFlareLight, left);
			handNote = $"from {fixedAge:0.###} s on {(hand ? "HandR" : "his core (no HandR entry)")}";
		}

		// Ends the hand flare (a pop on the hit, a quick fade otherwise) and shrinks the cubes.
		void EndWorldFx(bool hit)
		{
			if (handFlare)
			{
				if (hit)
				{
					handFlare.End(CinematicFx.HandFlarePopTime, CinematicFx.HandFlarePop);
					handNote += $", popped at {fixedAge:0.###} s";
				}
				else
				{
					handFlare.End(0.1f);
					handNote += $", ended early at {fixedAge:0.###} s";
				}
			}
			handFlare = null;
			handFlareDone = true;

			if (cubes)
			{
				cubes.End(CinematicFx.CubeShrink);
				cubesNote += hit ? $", shrunk from the hit at {fixedAge:0.###} s"
				                 : $", shrunk early at {fixedAge:0.###} s";
			}
			cubes = null;
		}

		void PlayHitEffect()
		{
			// the Final Hit strike effect, at his feet. Prefer the Phainon-owned copy; fall back to
			// the registered stock effect if the copy didn't build (false = not transmitted).
			if (PhainonEffects.finalHitNova)
			{
				PhainonEffects.SpawnLocal(PhainonEffects.finalHitNova, "Khaslana Final Hit nova",
				    characterBody.footPosition, Quaternion.identity, 20f);
			}
			else if (EffectCheck.IsRegistered(KhaslanaForm.finalHitEffect, "Khaslana Final Hit effect"))
			{
				EffectManager.SpawnEffect(KhaslanaForm.finalHitEffect,
				    new EffectData { origin = characterBody.footPosition, scale = 20f }, false);
			}
		}

		// Server: deal the one hit, before Revert strips the Eidolon factor.
		void FireHitServer()
		{
			var master = characterBody.master;
			// Once the form has reverted there is no hit. This also keeps a second call from
			// dealing damage.
			if (!master || !PhainonMasterState.IsKhaslanaActive(master))
				return;

			var damage = damageCoefficient * EidolonSkillFactor * damageStat;
			var hit = AttackUtil.HitscanAll(characterBody, damage, true, DamageSource.Special);
			Log.Info($"{characterBody.name}: Final Hit, {damage:0} damage (Eidolon factor {EidolonSkillFactor:0.###}) split over {hit} enemies.");
		}

		// Server: the form revert, fired from the attack itself.
		void RevertServer()
		{
			var master = characterBody.master;
			if (master)
				PhainonMasterState.Revert(master);
		}

		protected override bool HoldsGodMode => true;

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return (InterruptPriority)9;
		}
	}

	// The wait at the front of Khaslana's Final Hit: it plays nothing and waits for every
	// other busy state machine (and a real state on the body machine) to finish. It starts
	// the hit on the first frame they are free, capped at maxWait. The master's exit
	// deadline is pushed out to cover the wait.
	public class KhaslanaFinalHitWait : PhainonSkillState, ICinematicState
	{
		[SerializeField] public static float maxWait = 10f;

		EntityStateMachine[] machines;
		EntityStateMachine bodyMachine;
		string waitedFor;
		bool done;

		public override void OnEnter()
		{
			base.OnEnter();

			HoldInvincibility();

			machines = gameObject.GetComponents<EntityStateMachine>();
			bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");

			if (NetworkServer.active && characterBody)
			{
				var data = characterBody.master ? PhainonMasterState.GetData(characterBody.master) : null;
				// Max only ever pushes the deadline later. The 2 s margin covers the hit after a
				// capped wait; for example, 10 + 2 puts it 12 s from now.
				if (data) data.exitDeadline = Mathf.Max(data.exitDeadline, Time.fixedTime + maxWait + 2f);
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// Only the authority decides when to move on. done keeps SetNextState from being
			// called again on later frames.
			if (!isAuthority || done) return;

			var capped = fixedAge >= maxWait;
			// god mode while it waits; once capped, the hold takes over the other states.
			CinematicHold.Engage(gameObject, capped);

			var busy = BusyMachines();
			if (busy != null) waitedFor = busy;

			// The wait ends when no other machine is busy and the body machine is either missing
			// or already in CinematicHold.
			if ((!bodyMachine || bodyMachine.state is CinematicHold) && busy == null)
			{
				MoveOn(waitedFor == null ? "nothing to wait for" : $"waited {fixedAge:0.##} s for {waitedFor}");
				return;
			}
			if (capped)
			{
				Log.Warning($"{characterBody.name}: Final Hit wait capped at {maxWait:0.#} s (busy: {busy ?? "Body machine not held yet"}); the Final Hit cuts it.");
				MoveOn($"capped after {fixedAge:0.##} s");
			}
		}

		void MoveOn(string note)
		{
			done = true;
			Log.Info($"{characterBody.name}: Final Hit begins ({note}).");
			outer.SetNextState(new KhaslanaFinalHit());
		}

		// Every other machine must be free of the CinematicHold lock; the body machine counts
		// as busy only while a real (non-CinematicHold) state is running or booked.
		string BusyMachines()
		{
			StringBuilder busy = null;
			foreach (var machine in machines)
			{
				// This machine runs the wait itself, and the body machine is checked on its own
				// below.
				if (!machine || machine == outer || machine == bodyMachine) continue;
				if (CinematicHold.IsFree(machine))
					continue;

				// A booked nextState is reported before the running state, because it is what the
				// machine will do next.
				var holding = machine.nextState ?? machine.state;
				// The first busy entry creates the builder; later ones are joined with a comma.
				busy = busy == null ? new StringBuilder() : busy.Append(", ");
				busy.Append($"{machine.customName} ({holding?.GetType().Name ?? "none"})");
			}

			// The body machine counts as busy only when neither its current nor its booked state
			// is CinematicHold and IsFree says it is not free.
			if (bodyMachine && !(bodyMachine.state is CinematicHold) && !CinematicHold.IsFree(bodyMachine)
			    && !(bodyMachine.nextState is CinematicHold))
			{
				busy = busy == null ? new StringBuilder() : busy.Append(", ");
				busy.Append($"{bodyMachine.customName} ({(bodyMachine.nextState ?? bodyMachine.state)?.GetType().Name ?? "none"})");
			}

			return busy?.ToString();
		}

		public override void OnExit()
		{
			ReleaseInvincibility();
			base.OnExit();
		}

		protected override bool HoldsGodMode => true;

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return (InterruptPriority)9;
		}
	}
}
