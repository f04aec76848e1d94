/*
 * Wraps LunarDetonatorSkill.InstanceData.OnInventoryChanged with a MonoMod Hook so the original
 * runs only while the instance and its skillSlot are non-null; otherwise the call returns early,
 * and the first such skip is logged.
 */
using System;
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2.Skills;

namespace PhainonMod.Hooks
{
	/// <summary>
	/// Ruin's inventory listener is skipped once Ruin has left its skill slot.
	/// </summary>
	internal static class RuinGuardHooks
	{
		/// <summary>
		/// Keeps the Hook object referenced for the rest of the launch; nothing here disposes it.
		/// </summary>
		private static Hook hook;
		private static bool skipLogged;

		internal static void Init()
		{
			// A name-only lookup finds a public method; if it is renamed or made non-public, the
			// result is null and no hook is installed.
			MethodInfo target = typeof(LunarDetonatorSkill.InstanceData).GetMethod("OnInventoryChanged");
			if (target == null)
			{
				Log.Warning("RuinGuardHooks: LunarDetonatorSkill.InstanceData.OnInventoryChanged not found; Ruin's listener left unguarded.");
				return;
			}

			hook = new Hook(target,
				new Action<Action<LunarDetonatorSkill.InstanceData>, LunarDetonatorSkill.InstanceData>(OnInventoryChanged));
			Log.Info("RuinGuardHooks: Ruin's inventory listener guarded (skipped once Ruin has left the slot).");
		}

		private static void OnInventoryChanged(Action<LunarDetonatorSkill.InstanceData> orig, LunarDetonatorSkill.InstanceData self)
		{
			// A null skillSlot is the only sign checked that Ruin has left the slot; skipLogged
			// stays true afterwards, so later skips are silent.
			if (self == null || self.skillSlot == null)
			{
				if (!skipLogged)
				{
					skipLogged = true;
					Log.Info("RuinGuardHooks: Ruin's inventory listener ran after Ruin left the slot; skipped (logged once per launch).");
				}
				return;
			}
			orig(self);
		}
	}
}
