using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;
using PhainonMod.Content;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
namespace PhainonMod.Hooks
{
    // BaseAI skips flying targets through CharacterBody.isFlying reads. Each read is passed through
    // `FilterFlyingForAI`, which reports Khaslana as not flying, so flier-ignoring AI still targets her.
    internal static class AiTargetHooks
    {
        // FindEnemyHurtBox, OnBodyDamaged, OnServerDamageDealt, GameObjectPassesSkillDriverFilters.
        internal const int ExpectedSites = 4;

        // applies[name] = times this method's IL went through Patch. Above 1 the IL was rebuilt,
        // e.g. because another mod hooked the same method, so a repeat is logged.
        private static readonly Dictionary<string, int> applies = new Dictionary<string, int>();

        internal static void Init()
        {
            int sites = 0;
            sites += Patch("FindEnemyHurtBox", m => IL.RoR2.CharacterAI.BaseAI.FindEnemyHurtBox += m);
            sites += Patch("OnBodyDamaged", m => IL.RoR2.CharacterAI.BaseAI.OnBodyDamaged += m);
            sites += Patch("OnServerDamageDealt", m => IL.RoR2.CharacterAI.BaseAI.OnServerDamageDealt += m);
            sites += Patch("GameObjectPassesSkillDriverFilters", m => IL.RoR2.CharacterAI.BaseAI.GameObjectPassesSkillDriverFilters += m);
            string summary = $"AiTargetHooks: BaseAI isFlying reads retargeted ({sites} sites): flier-ignoring AI targets Khaslana.";
            // This counts reads, not methods: 2 reads in one method and 0 in another still sum to
            // 4.
            if (sites == ExpectedSites)
                Log.Info(summary);
            else
                Log.Warning(summary + $" Expected {ExpectedSites} (game update?).");

            // Lists the masters that ignore fliers and their flier-rejecting skill drivers.
            MasterCatalog.availability.CallWhenAvailable(LogFlierBlindMasters);
        }

        // Public so WrapFlierReads can look it up by name.
        public static bool FilterFlyingForAI(CharacterBody body, bool flying)
        {
            // A null or destroyed body keeps its flag. Only a flying Khaslana turns true into
            // false, and false always stays false.
            return flying && (!body || !PhainonContent.IsPhainonBody(body));
        }

        // Registers the IL edit ahead of other hooks on the same method. Returns the number of
        // replaced reads, 0 when hooking or patching failed.
        private static int Patch(string name, Action<ILContext.Manipulator> register)
        {
            int count = 0;
            try
            {
                // The context applies only to hooks made while it is alive, so register must run
                // inside this scope.
                using var _ = new DetourContext { Before = { "*" } };
                register(il =>
                {
                    try
                    {
                        // The manipulator runs when the hook is added, so count is set before
                        // Patch checks it. A later rebuild updates count only after Patch has
                        // returned.
                        count = WrapFlierReads(il);
                        applies.TryGetValue(name, out int runs);
                        applies[name] = ++runs;
                        if (runs > 1)
                        {
                            string later = $"AiTargetHooks: BaseAI.{name} re-applied (another mod hooked it, run {runs}): {count} site(s).";
                            if (count > 0) Log.Info(later);
                            else Log.Warning(later + " Fliers stay hidden from it.");
                        }
                    }
                    catch (Exception ex)
                    {
                        count = 0;
                        Log.Error($"AiTargetHooks: IL patch of BaseAI.{name} failed, left unpatched: {ex}");
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error($"AiTargetHooks: could not hook BaseAI.{name}: {ex}");
            }
            // This covers both failure paths, because each leaves count at 0.
            if (count == 0)
                Log.Warning($"AiTargetHooks: BaseAI.{name}: no isFlying read found; fliers stay hidden from it.");
            return count;
        }

        // Duplicates the body before each isFlying read and passes body and flag to the filter.
        private static int WrapFlierReads(ILContext il)
        {
            var filter = il.Import(typeof(AiTargetHooks).GetMethod(nameof(FilterFlyingForAI)));
            // Collected up front, because emitting changes il.Instrs, which must not change while
            // it is being enumerated.
            var reads = il.Instrs
                .Where(i => IlCalls.Is(IlCalls.Target(il, i), "RoR2.CharacterBody", "get_isFlying"))
                .ToList();
            var cursor = new ILCursor(il);
            foreach (var read in reads)
            {
                cursor.Goto(read, MoveType.AfterLabel);
                // The body is duplicated so that the read and the filter each get one copy, and
                // the stack depth after the call is unchanged. AfterLabel makes branches that
                // targeted the read land on the Dup, so every path supplies the extra copy.
                cursor.Emit(OpCodes.Dup);
                cursor.Goto(read, MoveType.After);
                // Consumes the body and the flag and pushes the filtered flag in place of the
                // original.
                cursor.Emit(OpCodes.Call, filter);
            }
            return reads.Count;
        }

        // Logs masters whose AI ignores fliers and masters with skill drivers that require a non-flier target.
        private static void LogFlierBlindMasters()
        {
            var ignoreFliers = new List<string>();
            var nonFlierDrivers = new List<string>();
            foreach (CharacterMaster master in MasterCatalog.allMasters)
            {
                if (!master) continue;
                var ai = master.GetComponent<BaseAI>();
                if (ai && ai.ignoreFliers)
                    ignoreFliers.Add(master.name);
                int n = master.GetComponents<AISkillDriver>()
                    .Count(d => d && d.selectionRequiresTargetNonFlier);
                if (n > 0) nonFlierDrivers.Add($"{master.name} x{n}");
            }
            Log.Info($"AiTargetHooks: masters with ignoreFliers ({ignoreFliers.Count}): {(ignoreFliers.Count > 0 ? string.Join(", ", ignoreFliers) : "none")}; " +
                     $"with non-flier skill drivers ({nonFlierDrivers.Count}): {(nonFlierDrivers.Count > 0 ? string.Join(", ", nonFlierDrivers) : "none")}.");
        }
    }
}
