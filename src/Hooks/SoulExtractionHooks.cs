/*
 * Keeps bodies that ForcedStateGuard shields from losing their soul. Three IL manipulators
 * retarget each CharacterBody.CheckHandlingConfig(BodyHandlingOption, bool) call to the static
 * CheckHandlingConfig below. An On hook removes shielded hurt boxes from ReapState.HandleReapHits.
 * Both paths share LogOnce's set, so each source and reason pair is logged once per launch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates.Reaper;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using RoR2;

namespace PhainonMod.Hooks
{
	/// <summary>
	/// Soul extraction: the CharacterBody.CheckHandlingConfig calls in
	/// ChampRushMissionController.ReaperExtractSoul, SoulExtractionController.CanSoulBeExtracted and
	/// SoulLockChannel.SpawnSigils are routed through CheckHandlingConfig below, and the hunt
	/// Harvester's Reap drops the hurt boxes of bodies ForcedStateGuard shields.
	/// </summary>
	internal static class SoulExtractionHooks
	{
		internal static void Init()
		{
			int patched = 0;
			// Each manipulator adds at most 1, so the logged count is out of three methods, not
			// call sites.
			IL.RoR2.ChampRushMissionController.ReaperExtractSoul += il => patched += Patch(il, "ReaperExtractSoul");
			IL.RoR2.SoulExtractionController.CanSoulBeExtracted += il => patched += Patch(il, "CanSoulBeExtracted");
			IL.EntityStates.ChampRushReaper.SoulLockChannel.SpawnSigils += il => patched += Patch(il, "SoulLockChannel.SpawnSigils");

			On.EntityStates.Reaper.ReapState.HandleReapHits += OnHandleReapHits;

			Log.Info($"SoulExtractionHooks: {patched}/3 handling-config gates patched, hunt Reap filtered "
				+ $"(Khaslana keeps his soul).");
		}

		private static int Patch(ILContext il, string name)
		{
			try
			{
				ILCursor cursor = new(il);
				int sites = 0;
				while (cursor.TryGotoNext(x => x.MatchCallOrCallvirt(vanillaCheck)))
				{
					// No arguments are emitted: the instance call's stack (body, option,
					// defaultOption) already matches the static method's parameter list, so only
					// the opcode and target change.
					cursor.Next.OpCode = OpCodes.Call;
					cursor.Next.Operand = il.Import(typeof(SoulExtractionHooks)
						.GetMethod(nameof(CheckHandlingConfig)));
					sites++;
				}
				if (sites == 0)
				{
					Log.Error($"SoulExtractionHooks: no CheckHandlingConfig call in {name} (game update?); "
						+ "Khaslana's soul can be extracted there.");
					return 0;
				}
				// Reports success for the method as a whole; several rewritten sites still count
				// as 1.
				return 1;
			}
			catch (Exception e)
			{
				Log.Error($"SoulExtractionHooks: IL patch of {name} failed, left unpatched: {e}");
				return 0;
			}
		}

		/// <summary>
		/// Stands in for CharacterBody.CheckHandlingConfig at the patched sites: for the soul-extraction
		/// option, a body ForcedStateGuard shields answers true; everything else goes to the body.
		/// </summary>
		public static bool CheckHandlingConfig(CharacterBody body, BodyHandlingOption option, bool defaultOption)
		{
			// Only the soul-extraction option is overridden. A shielded body reports it as set
			// (true), which disables extraction. Any other option, or an unshielded body, is
			// answered by the body itself.
			if(option == BodyHandlingOption.DisableSoulExtraction)
			{
				string shieldReason = ForcedStateGuard.ShieldReason(body);
				if(shieldReason != null)
				{
					LogOnce("Champ Rush Harvester", shieldReason);
				    return true;
				}
			}
			return body.CheckHandlingConfig(option, defaultOption);
		}

		private static void LogOnce(string source, string reason)
		{
			// HashSet.Add returns false for a pair already seen, so repeats are silent while a new
			// reason still logs.
			if(logged.Add(source + "|" + reason))
				Log.Info($"SoulExtractionHooks: {source} soul rip refused ({reason}); further ones are silent this launch.");
		}

		private static void OnHandleReapHits(On.EntityStates.Reaper.ReapState.orig_HandleReapHits orig,
			ReapState self, List<HurtBox> hurtBoxes)
		{
			// The caller's list is edited in place before orig runs, so orig never sees shielded
			// hurt boxes. Null entries and entries without a health component yield a null reason
			// and are kept.
			if(hurtBoxes != null)
				hurtBoxes.RemoveAll(h =>
				{
					string reason = h && h.healthComponent ? ForcedStateGuard.ShieldReason(h.healthComponent.body) : null;
					if(reason != null)
						LogOnce("hunt Harvester Reap", reason);
					return reason != null;
				});
			orig(self, hurtBoxes);
		}

		/// <summary>
		/// Naming the parameter types pins the two-argument overload, so a call to any other
		/// overload is never retargeted.
		/// </summary>
		private static readonly MethodInfo vanillaCheck = typeof(CharacterBody).GetMethod(nameof(CharacterBody.CheckHandlingConfig),
			new[] { typeof(BodyHandlingOption), typeof(bool) });
		private static readonly HashSet<string> logged = new();
	}
}
