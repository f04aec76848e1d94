using System;
using EntityStates.CursedBook.Spells;
using PhainonMod.Content;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
	/// <summary>
	/// Reincarnation: when the ritual circle's KillAllMarked found no one to sacrifice, an invincible
	/// Phainon/Khaslana body holding the N'tormat inside the circle counts as sacrificed and travels
	/// alive. The gold-to-XP step of that trip's scene exit is then capped at ExtractExpCapSeconds;
	/// leftover gold is converted at once.
	/// </summary>
	internal static class ReincarnationHooks
	{
		/// <summary>
		/// NegativeInfinity means no trip is pending. It is set to KillAllMarked time plus 5 s,
		/// e.g. 100 s gives 105 s, and ExtractExp must start by then.
		/// </summary>
		private static float aliveTripPendingUntil = float.NegativeInfinity; // Time.time on the server

		internal static void Init()
		{
			On.EntityStates.CursedBook.RitualCircle.Kill.KillAllMarked += OnKillAllMarked;
			On.RoR2.SceneExitController.SetState += OnSceneExitSetState;

			Log.Info("ReincarnationHooks: RitualCircle.Kill.KillAllMarked registered (an invincible "
				+ "Phainon/Khaslana key holder in the circle counts as sacrificed and travels alive).");
			Log.Info($"ReincarnationHooks: SceneExitController.SetState registered (that trip's "
				+ $"gold-to-XP step is capped at {ExtractExpCapSeconds} s).");
		}

		// ---- 1b. Gold-to-XP cap ------------------------------------------------------

		/// <summary>
		/// Seconds the alive trip's gold-to-XP step may run before the leftover gold is converted at once.
		/// </summary>
		private const float ExtractExpCapSeconds = 5f;

		private static void OnSceneExitSetState(On.RoR2.SceneExitController.orig_SetState orig,
			SceneExitController self, SceneExitController.ExitState newState)
		{
			// orig runs first so the controller is already in the new state when the cap starts
			// checking exitState.
			orig(self, newState);

			// This runs only on the server and only inside the pending window.
			if (!NetworkServer.active || newState != SceneExitController.ExitState.ExtractExp
				|| Time.time > aliveTripPendingUntil)
			    return;

			try
			{
				// Only an exit whose state machine is transitioning out of the scene for the trip.
				bool trip = false;
				// It counts as a trip if any state machine is in TransitioningOutOfScene.
				foreach(EntityStateMachine machine in self.GetComponents<EntityStateMachine>())
					trip |= machine.state is TransitioningOutOfScene;
				// At most one cap is attached per controller.
				if(!trip || self.GetComponent<AliveTripExpCap>())
				    return;

				// The window is used up, so one sacrifice caps one exit only.
				aliveTripPendingUntil = float.NegativeInfinity;
				self.gameObject.AddComponent<AliveTripExpCap>().controller = self;
				Log.Info($"Reincarnation: gold-to-XP for the alive trip capped at {ExtractExpCapSeconds} s.");
			}
			catch (Exception e)
			{
				Log.Error($"Reincarnation: could not cap the alive trip's gold-to-XP step: {e}");
			}
		}

		/// <summary>
		/// Sits on the SceneExitController while it extracts experience. After ExtractExpCapSeconds it
		/// takes every player's leftover gold, awards half of it as XP (split per player, to the body
		/// or else the team) and destroys the experience collector.
		/// </summary>
		private sealed class AliveTripExpCap : MonoBehaviour
		{
			internal SceneExitController controller;
			private float age;

			private void FixedUpdate()
			{
				// The cap removes itself if the controller is gone or has left ExtractExp before
				// the cap ran.
				if (!NetworkServer.active || !controller || controller.exitState != SceneExitController.ExitState.ExtractExp)
				{
					Destroy(this);
					return;
				}
				age += Time.fixedDeltaTime;
				// It keeps waiting while there is no collector, so the flush never runs without
				// one to destroy.
				if (age < ExtractExpCapSeconds || !controller.experienceCollector)
				    return;

				try
				{
					var instances = PlayerCharacterMasterController.instances;
					ulong capped = 0;
					for(int i = 0; i < instances.Count; i++)
					{
						CharacterMaster master = instances[i] ? instances[i].master : null;
						if(!master || master.money == 0u)
						    continue;
						uint remaining = master.money;
						master.money = 0u;
						capped += remaining;
						// Half the leftover gold as XP, split per player.
						ulong awardPerUser = (ulong)((remaining / 2f) / instances.Count);
						CharacterBody body = master.GetBody();
						if(body)
						    ExperienceManager.instance.AwardExperience(controller.transform.position, body, awardPerUser);
						else
						    TeamManager.instance.GiveTeamExperience(master.teamIndex, awardPerUser);
					}
					Log.Info($"Reincarnation: gold-to-XP cap reached after {age:0.0} s; "
						+ $"{capped} leftover gold converted, teleport-out starts.");
				}
				catch (Exception e)
				{
					Log.Error($"Reincarnation: gold-to-XP flush failed; the collector is ended anyway: {e}");
				}
				// The collector is destroyed even if the flush threw, so the exit always
				// continues.
				Destroy(controller.experienceCollector);
				Destroy(this);
			}
		}

		private static bool OnKillAllMarked(On.EntityStates.CursedBook.RitualCircle.Kill.orig_KillAllMarked orig,
			EntityStates.CursedBook.RitualCircle.Kill self)
		{
			// A vanilla success is returned unchanged; only a failed sacrifice can be overridden.
			bool sacrificed = orig(self);
			if(sacrificed || !NetworkServer.active)
			    return sacrificed;

			try
			{
				CharacterBody heldKeyBody = FindSkippedPhainonHolder(self);
				if(heldKeyBody)
				{
					Log.Info($"Reincarnation: {heldKeyBody.name} (Khaslana {PhainonContent.IsKhaslana(heldKeyBody)}) "
						+ $"holds the N'tormat in the ritual circle; counted as sacrificed, he travels alive.");
					// This arms the window that OnSceneExitSetState checks.
					aliveTripPendingUntil = Time.time + ExtractExpCapSeconds;
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Error($"Reincarnation: scan for an invincible Phainon key holder failed; vanilla result kept: {e}");
			}

			return sacrificed;
		}

		/// <summary>
		/// An invincible Phainon body inside the circle's vertical tube zone whose player master's
		/// inventory holds the key item, or null.
		/// </summary>
		private static CharacterBody FindSkippedPhainonHolder(EntityStates.CursedBook.RitualCircle.Kill self)
		{
			if(!self.verticalTubeZone)
				return null;
			var bodies = CharacterBody.readOnlyInstancesList;
			for(int i = bodies.Count - 1; i >= 0; i--)
			{
				CharacterBody body = bodies[i];
				// Only invincible Phainon bodies qualify.
				if(!body || !body.healthComponent || !PhainonContent.IsPhainonBody(body) || !Util.IsBodyInvincible(body))
				    continue;
				if(!self.verticalTubeZone.IsInBounds(body.corePosition))
				    continue;
				CharacterMaster master = body.master;
				// The master must be player-controlled.
				if(!master || master.playerCharacterMasterController == null)
				    continue;
				Inventory inventory = master.inventory;
				if(inventory && inventory.GetKeyItemIndex() == DLC4Content.KeyItems.CursedBook.keyItemIndex)
				    return body;
			}
			return null;
		}
	}
}
