using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Content;
using PhainonMod.Core;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
	/// <summary>
	/// Stops Phainon's own hits and kills from triggering item procs.
	///
	/// On-hit: ProcessHitEnemy and OnHitAllProcess are skipped for his hits with a non-zero proc
	/// coefficient (BehemothHooks.OnHit still runs from OnHitAllProcess first), and TakeDamageProcess
	/// sets the proc coefficient of every hit he deals to 0.
	///
	/// On-kill: the Inventory.GetItemCountEffective calls in GlobalEventManager.OnCharacterDeath and
	/// CharacterBody.AddMultiKill are routed through ProcFilter, and OnKilledOtherServer does nothing
	/// for his body.
	/// </summary>
	internal static class ProcHooks
	{
		/// <summary>
		/// The expected counts only drive a warning; a different non-zero count is still patched
		/// and counted.
		/// </summary>
		internal const int ExpectedOnCharacterDeathSites = 23;
		internal const int ExpectedAddMultiKillSites = 2;
		private const string ItemDefType = "RoR2.ItemDef";

		/// <summary>
		/// Distinct zeroed hit sources this launch, for the log.
		/// </summary>
		private static readonly HashSet<string> zeroedSources = new();

		/// <summary>
		/// The on-hit guards are attached before the IL patches, so they stay in place even if a
		/// patch below fails.
		/// </summary>
		internal static void Init()
		{
			On.RoR2.GlobalEventManager.ProcessHitEnemy += OnProcessHitEnemy;
			On.RoR2.GlobalEventManager.OnHitAllProcess += OnHitAllProcess;
			On.RoR2.HealthComponent.TakeDamageProcess += OnTakeDamageProcess;

			Log.Info("ProcHooks: on-hit guards registered (ProcessHitEnemy, OnHitAllProcess; "
				+ "TakeDamageProcess: proc coefficient 0 on every hit he deals).");

			// Ldarg_1 supplies the extra context argument for GetItemCountFiltered; AddMultiKill
			// below uses Ldarg_0 with GetItemCountForBody instead.
			int globalDeathSites = Patch("GlobalEventManager.OnCharacterDeath", ExpectedOnCharacterDeathSites,
				static il => ReplaceItemCountCalls(il, OpCodes.Ldarg_1, nameof(ProcFilter.GetItemCountFiltered)),
				static m => IL.RoR2.GlobalEventManager.OnCharacterDeath += m);

			int multiKillSites = Patch("CharacterBody.AddMultiKill", ExpectedAddMultiKillSites,
				static il => ReplaceItemCountCalls(il, OpCodes.Ldarg_0, nameof(ProcFilter.GetItemCountForBody)),
				static m => IL.RoR2.CharacterBody.AddMultiKill += m);

			On.RoR2.CharacterBody.OnKilledOtherServer += OnKilledOtherServer;

			Log.Info($"ProcHooks: on-kill filters registered (OnCharacterDeath {globalDeathSites} sites, "
				+ $"AddMultiKill {multiKillSites} sites, OnKilledOtherServer).");
		}

		/// <param name="register">Subscribes the manipulator (IL.X += m).</param>
		/// <returns>sites rewritten; 0 on any failure (left unpatched, logged).</returns>
		private static int Patch(string name, int expected, Func<ILContext, int> patch, Action<ILContext.Manipulator> register)
		{
			// int.MinValue = manipulator never ran, -1 = the patch threw; neither passes for "nothing to replace".
			int sites = int.MinValue;
			// Sites are read as soon as register returns, so this relies on the manipulator
			// running during the subscription; if it does not, sites stays int.MinValue.
			try
			{
				// After = "*" orders this manipulator after every other one, and the context must
				// be live while register subscribes.
				using (new DetourContext { After = { "*" } })
				{
					register(il =>
					{
						try
						{
							sites = patch(il);
						}
						catch (Exception e)
						{
							// -1 marks a thrown patch, which is logged here rather than at the
							// zero-match check; Math.Max below turns it into 0.
							sites = -1;
							Log.Error($"ProcHooks: IL patch of {name} failed, left unpatched: {e}");
						}
					});
				}
			}
			catch (Exception e)
			{
				Log.Error($"ProcHooks: could not hook {name}: {e}");
				return 0;
			}

			if (sites == int.MinValue)
			{
				Log.Error($"ProcHooks: {name}: the IL manipulator did not run; nothing suppressed there.");
				return 0;
			}

			// Zero matches counts as an error, not a warning, because no proc on that path is then
			// filtered.
			if (sites == 0)
			{
				Log.Error($"ProcHooks: {name}: no Inventory.GetItemCountEffective call matched; nothing suppressed there.");
			}
			else if (sites > 0 && sites != expected)
			{
				Log.Warning($"ProcHooks: {name}: patched {sites} call sites, expected {expected} (game update?).");
			}
			// For example, -1 returns 0 and 23 returns 23.
			return Math.Max(sites, 0);
		}

		/// <summary>
		/// Replaces each GetItemCountEffective(ItemDef) call with the named ProcFilter method and
		/// emits contextArg next to it.
		/// </summary>
		private static int ReplaceItemCountCalls(ILContext il, OpCode contextArg, string filterName)
		{
			// A renamed filter throws here, which Patch's inner catch records as -1.
			MethodInfo filter = typeof(ProcFilter).GetMethod(filterName, BindingFlags.Public | BindingFlags.Static)
				?? throw new MissingMethodException(nameof(ProcFilter), filterName);
			Mono.Cecil.MethodReference filterRef = il.Import(filter);

			ILCursor cursor = new(il);
			List<Instruction> sites = new();
			// All matches are collected before any edit, so the search never visits emitted
			// instructions.
			while (cursor.TryGotoNext(MoveType.Before, instr => IsItemCountCall(il, instr)))
			{
				sites.Add(cursor.Next);
				cursor.Index++; // step past, no overlapping matches
			}

			foreach (Instruction call in sites)
			{
				// AfterLabel also moves labels that pointed at the call onto the pushed argument,
				// so a branch landing there still pushes it.
				cursor.Goto(call, MoveType.AfterLabel);
				cursor.Emit(contextArg);
				// Call, not callvirt, because the filter is static; the original call may have
				// been callvirt.
				call.OpCode = OpCodes.Call;
				call.Operand = filterRef;
			}
			return sites.Count;
		}

		private static bool IsItemCountCall(ILContext il, Instruction instr)
		{
			Mono.Cecil.MethodReference method = IlCalls.Target(il, instr);
			// Only the single-ItemDef overload matches; other GetItemCountEffective overloads stay
			// untouched.
			return IlCalls.Is(method, "RoR2.Inventory", nameof(Inventory.GetItemCountEffective))
				&& method.Parameters.Count == 1
				&& method.Parameters[0].ParameterType.FullName == ItemDefType;
		}

		/// <summary>
		/// The Unity bool check treats a destroyed attacker as not his.
		/// </summary>
		private static bool IsOurs(GameObject attacker) =>
			attacker && PhainonContent.IsPhainonBody(attacker.GetComponent<CharacterBody>());

		// ---- 1. On-hit procs -------------------------------------------------------------

		private static void OnProcessHitEnemy(On.RoR2.GlobalEventManager.orig_ProcessHitEnemy orig,
			GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
		{
			// A hit with proc coefficient 0 still reaches orig; only his non-zero hits are
			// dropped.
			if (damageInfo != null && damageInfo.procCoefficient != 0f && IsOurs(damageInfo.attacker))
			    return;
			orig(self, damageInfo, victim);
		}

		private static void OnHitAllProcess(On.RoR2.GlobalEventManager.orig_OnHitAllProcess orig,
			GlobalEventManager self, DamageInfo damageInfo, GameObject hitObject)
		{
			try
			{
				// Behemoth runs before the skip so his melee hits keep it, and its exception
				// cannot stop the rest of this hook.
				BehemothHooks.OnHit(damageInfo);
			}
			catch (Exception e)
			{
				AttackUtil.ReportDamageException(e, "Behemoth (melee)", hitObject ? hitObject.GetComponent<CharacterBody>() : null);
			}

			if (damageInfo != null && damageInfo.procCoefficient != 0f && IsOurs(damageInfo.attacker))
				return;

			orig(self, damageInfo, hitObject);
		}

		private static void OnTakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
			HealthComponent self, DamageInfo damageInfo)
		{
			if (damageInfo != null && damageInfo.procCoefficient != 0f && IsOurs(damageInfo.attacker))
			{
				NoteZeroedProc(damageInfo);
				// This changes the shared DamageInfo, so every later handler of this hit sees 0;
				// it is logged first to keep the original value.
				damageInfo.procCoefficient = 0f;
			}

			orig(self, damageInfo);
		}

		/// <summary>
		/// Log-only: which inflictors mint the hits this zeroes, once each per launch (capped so a
		/// runaway proc loop cannot flood the log).
		/// </summary>
		private static void NoteZeroedProc(DamageInfo damageInfo)
		{
			// After 32 distinct sources nothing more is logged.
			if (zeroedSources.Count >= 32)
				return;
			// The key is inflictor name plus color index, so one inflictor with two colors logs
			// twice.
			string source = (damageInfo.inflictor ? damageInfo.inflictor.name : "no inflictor")
				+ " / " + damageInfo.damageColorIndex;
			if (zeroedSources.Add(source))
				Log.Info($"ProcHooks: proc coefficient {damageInfo.procCoefficient:0.##} -> 0 on a hit by Phainon from {source} "
					+ "(first time this session).");
		}

		// ---- 2. On-kill passives ---------------------------------------------------------

		private static void OnKilledOtherServer(On.RoR2.CharacterBody.orig_OnKilledOtherServer orig,
			CharacterBody self, DamageReport damageReport)
		{
			// His kills skip all of orig, not only item effects.
			if (PhainonContent.IsPhainonBody(self))
				return;
			orig(self, damageReport);
		}
	}
}
