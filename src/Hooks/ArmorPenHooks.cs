/*
 * Raises the armor damage multiplier inside HealthComponent.TakeDamageProcess for hits by Khaslana
 * at the armor-penetration eidolon. Init registers an IL patch ordered after all other IL hooks.
 * PatchArmorMultiplier finds where the multiplier is computed and stored, and inserts a call to
 * Penetrate that rewrites that local.
 */
using System;

using Mono.Cecil.Cil;

using MonoMod.Cil;

using PhainonMod.Content;

using PhainonMod.Core;

using PhainonMod.Modules;

using RoR2;

using UnityEngine;

using Log = PhainonMod.Log;



namespace PhainonMod.Hooks

{

	public static class ArmorPenHooks

	{

		internal static void Init()
		{
			// -1 means the patch threw or never reported back, so neither message below is logged.
			int sites = -1;
			try {
				using (MonoMod.RuntimeDetour.DetourContext c = new MonoMod.RuntimeDetour.DetourContext() { After = { "*" } }) {
					IL.RoR2.HealthComponent.TakeDamageProcess += (ILContext il) => {
						try {
							sites = PatchArmorMultiplier(il);
						} catch (Exception ex) {
							sites = -1;
							Log.Error($"ArmorPenHooks: IL patch of HealthComponent.TakeDamageProcess failed, left unpatched: {ex}");
						}
					};
				}
			} catch (Exception ex) {
				Log.Error($"ArmorPenHooks: could not hook HealthComponent.TakeDamageProcess: {ex}");
				return;
			}
			if (sites == 1) {
				Log.Info("ArmorPenHooks: Khaslana armor penetration registered (TakeDamageProcess armor multiplier).");
			} else if (sites == 0) {
				Log.Error("ArmorPenHooks: TakeDamageProcess armor multiplier not found (game update?); no armor penetration.");
			}
		}

		private static int PatchArmorMultiplier(ILContext il)
		{
			ILCursor cursor = new ILCursor(il);
			int armor = -1, multiplier = -1;
			// The pattern is 1 - armor / (armor + 100). The cursor lands just after the stloc, so
			// the emitted code adjusts the stored value.
			if (!cursor.TryGotoNext(MoveType.After,
					x => x.MatchLdcR4(1f), x => x.MatchLdloc(out armor), x => x.MatchLdloc(armor), x => x.MatchLdcR4(100f),
					x => x.MatchAdd(), x => x.MatchDiv(), x => x.MatchSub(), x => x.MatchStloc(out multiplier))) {
				return 0;
			}
			VariableDefinition multiVar = il.Body.Variables[multiplier];
			cursor.Emit(OpCodes.Ldloc, multiVar);
			// Argument 1 of the instance method is its DamageInfo.
			cursor.Emit(OpCodes.Ldarg_1);
			cursor.Emit(OpCodes.Call, typeof(ArmorPenHooks).GetMethod(nameof(Penetrate)));
			cursor.Emit(OpCodes.Stloc, multiVar);
			return 1;
		}

		public static float Penetrate(float multiplier, DamageInfo damageInfo)
		{
			GameObject attacker = damageInfo?.attacker;
			if (!attacker) {
				return multiplier;
			}
			CharacterBody body = attacker.GetComponent<CharacterBody>();
			if (!PhainonContent.IsKhaslana(body) || PhainonMasterState.GetEidolon(body.master) < PhainonMasterState.ArmorPenEidolon) {
				return multiplier;
			}
			// Negative config values add nothing. For example, armor 100 gives 0.5, and a pen of
			// 0.2 makes it 0.7.
			return multiplier + Mathf.Max(0f, Config.khaslanaArmorPen.Value);
		}
	}
}
