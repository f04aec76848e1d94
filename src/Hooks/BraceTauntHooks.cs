/*
 * Rewrites two RoR2 AI methods with MonoMod IL so that enemies carrying the BraceTaunt buff act on
 * the bracer. Init runs Patch once per method. Each Patch registers a manipulator whose step,
 * PatchCombat or WrapMaxDistance, finds IL sites and emits calls to the public Filter methods,
 * which then run on every AI update. The shared Mode field decides whether taunted enemies get the
 * forced chase and the ledge guard. Per-step site counts are written into Patch's counts array,
 * and Init compares them with the Expected constants to log either info or a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using EntityStates.AI;
using HG;
using Mono.Cecil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Components;
using PhainonMod.Content;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Mono.Cecil.Cil;
using RiskOfOptions;
using RiskOfOptions.Options;

namespace PhainonMod.Hooks
{
    // Keeps enemies taunted by Methodical Brace on the bracer: a forced chase, the chase movement
    // type, an optional ledge guard, and a range test that ignores the bracer's height above them.
    internal static class BraceTauntHooks
    {
        /// <summary>IL site counts expected per patched step.</summary>
        internal const int ExpectedChaseSites = 1;

        internal const int ExpectedMovementSites = 1;
        internal const int ExpectedCliffSites = 1;
        internal const int ExpectedRangeSites = 1;

        internal static void Init()
        {
            // Patch returns one count per site tuple, in tuple order: chase, movement type, cliff
            // guard. PatchCombat returns its counts in the same order.
            int[] combat = Patch("EntityStates.AI.Walker.Combat.UpdateAI",
                                 PatchCombat,
                                 m => IL.EntityStates.AI.Walker.Combat.UpdateAI += m,
                                 ("forced chase", "no forced chase for Khaslana's taunt; enemies keep their own movement."),
                                 ("movement type", "taunted enemies keep their skill driver's movement type."),
                                 ("cliff guard", "taunted enemies may walk off ledges under a hovering Khaslana."));
            // The lambda wraps WrapMaxDistance's single count in a one-element array so it fits
            // Patch's int[] contract.
            int[] skillDriver = Patch("BaseAI.GameObjectPassesSkillDriverFilters",
                                      il => new[] { WrapMaxDistance(il) },
                                      m => IL.RoR2.CharacterAI.BaseAI.GameObjectPassesSkillDriverFilters += m,
                                      ("height-free range", "melee enemies below a hovering, bracing Khaslana do not swing."));
            string counts = $"BraceTauntHooks: forced chase {combat[0]}, movement type {combat[1]}, cliff guard {combat[2]}, "
                          + $"height-free range {skillDriver[0]} site(s).";
            // Any count that differs from its expected value takes the warning branch, whether it
            // is 0 from a failed patch or 2 from a matched pattern that appears twice.
            if (combat[0] == ExpectedChaseSites && combat[1] == ExpectedMovementSites
                && combat[2] == ExpectedCliffSites && skillDriver[0] == ExpectedRangeSites)
            {
                Log.Info(counts);
            }
            else
            {
                Log.Warning(counts + $" Expected {ExpectedChaseSites}, {ExpectedMovementSites}, {ExpectedCliffSites} and "
                            + $"{ExpectedRangeSites} (game update?).");
            }
        }

        internal enum ChaseMode : int
        {
            /// <summary>Forced chase, ledges allowed.</summary>
            Straight = 0,

            /// <summary>Straight, but no walking off ledges under taunted Khaslana.</summary>
            Guard = 1,

            /// <summary>No forced chase for taunted enemies.</summary>
            Pathed = 2
        }

        /// <summary>
        /// Guard is the default: taunted enemies are forced to chase, but FilterWalkOffCliff keeps
        /// them off ledges. The patched IL reads Mode on every call, so changing it at runtime
        /// needs no re-patch.
        /// </summary>
        internal static ChaseMode Mode = ChaseMode.Guard;

        private static bool Taunted(BaseAIState state)
        {
            CharacterBody body = state?.body;
            // A missing or destroyed body counts as not taunted, so the filters then return the
            // game's own values.
            return body && body.HasBuff(PhainonBuffs.BraceTaunt);
        }

        // Keep the vanilla forced chase for berserk enemies; add it for taunted ones.
        public static bool FilterForcedChase(bool berserk, BaseAIState state)
        {
            // Berserk enemies keep the vanilla result whatever Mode is. For example, when berserk
            // is false and the enemy is taunted, Guard or Straight gives true and Pathed gives
            // false.
            if (berserk) return true;
            return Mode != ChaseMode.Pathed && Taunted(state);
        }

        // Taunted enemies chase their move target whatever the driver's movement type.
        public static AISkillDriver.MovementType FilterMovementType(AISkillDriver.MovementType movementType, BaseAIState state)
        {
            // This filter does not read Mode. Any taunted enemy gets ChaseMoveTarget, and other
            // enemies keep the stored value.
            return Taunted(state) ? AISkillDriver.MovementType.ChaseMoveTarget : movementType;
        }

        public static bool FilterWalkOffCliff(bool allow, BaseAIState state)
        {
            // The filter can only turn true into false, so a false written by the game is never
            // overridden.
            if (!allow) return false;
            return !(Mode == ChaseMode.Guard && Taunted(state));
        }

        // Range check: add the bracer's height above the bullseye, so enemies beneath a hovering
        // Khaslana reach her.  `maxSqr` is skillDriver.maxDistanceSqr.
        public static float FilterMaxDistanceSqr(float maxSqr, BaseAI ai, BaseAI.Target target)
        {
            // Each early return hands back the skill driver's own range unchanged.
            if (!ai || target == null) return maxSqr;
            CharacterBody enemy = ai.body;
            if (!enemy || !enemy.HasBuff(PhainonBuffs.BraceTaunt)) return maxSqr;
            // The widening applies only when the target's body has a KhaslanaBrace that is Armed.
            KhaslanaBrace brace = KhaslanaBrace.Find(target.characterBody);
            if (!brace || !brace.Armed) return maxSqr;

            // The origin falls back from the aim origin to the AI's body transform, then to the
            // body's own transform.
            Vector3 from = ai.bodyInputBank ? ai.bodyInputBank.aimOrigin
                         : (ai.bodyTransform ? ai.bodyTransform.position : enemy.transform.position);
            target.GetBullseyePosition(out Vector3 to);
            // For example: maxSqr is 9 (3 m), the bullseye is 4 m above the origin, and the scale
            // is 1. Then dy is 4 and the result is 25, so a target 3 m away horizontally and 4 m
            // up (distance squared 25) passes the test.
            float dy = (to.y - from.y) * enemy.invCurrentScale;
            return maxSqr + dy * dy;
        }

        /// <summary>How many times each IL manipulator has run.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, int> applies = new System.Collections.Generic.Dictionary<string, int>();

        // Registers one IL manipulator; returns the sites found per step and logs each missing one.
        private static int[] Patch(string name, Func<ILContext, int[]> wrap,
                                   Action<ILContext.Manipulator> register, params (string Name, string Consequence)[] sites)
        {
            // The manipulator closure captures this array and writes into it, so the counts are
            // visible here after register returns.
            int[] counts = new int[sites.Length];
            try
            {
                // Before "*" asks MonoMod to order this manipulator ahead of other hooks on the
                // same method. The using scope covers only the register call.
                using (new DetourContext { Before = { "*" } })
                    register((il) =>
                    {
                        try
                        {
                            int[] found = wrap(il);
                            for (int i = 0; i < sites.Length; i++)
                                counts[i] = i < found.Length ? found[i] : 0;
                            // MonoMod reruns every manipulator when another IL hook is added to
                            // the same method. This dictionary counts the runs, so any run after
                            // the first is reported as a re-application.
                            applies[name] = applies.TryGetValue(name, out int count) ? count + 1 : 1;
                            if (applies[name] > 1)
                                for (int i = 0; i < sites.Length; i++)
                                {
                                    string detail = $"BraceTauntHooks: {name} re-applied (another mod hooked it, run {applies[name]}): "
                                                  + $"{sites[i].Name} {counts[i]} site(s).";
                                    // On a rerun, a step that found zero sites is logged as an
                                    // error together with its consequence.
                                    if (counts[i] > 0) Log.Info(detail);
                                    else Log.Error(detail + " " + sites[i].Consequence);
                                }
                        }
                        catch (Exception x)
                        {
                            // Zeroing the counts makes the check below report every step as
                            // missing after a failed patch.
                            Array.Clear(counts, 0, counts.Length);
                            Log.Error($"BraceTauntHooks: IL patch of {name} failed, left unpatched: {x}");
                        }
                    });
            }
            catch (Exception x)
            {
                Log.Error($"BraceTauntHooks: could not hook {name}: {x}");
            }
            // This check runs once, after registration. Any step still at zero is logged,
            // including when the manipulator threw.
            for (int i = 0; i < sites.Length; i++)
                if (counts[i] == 0)
                    Log.Error($"BraceTauntHooks: {name} ({sites[i].Name}): site not found (game update?); {sites[i].Consequence}");
            return counts;
        }

        /// <summary>
        /// Filters the berserk forced-chase test, the movement type chosen inside that branch and
        /// every write of `allowWalkOffCliff`.
        /// </summary>
        private static int[] PatchCombat(ILContext il)
        {
            // GetMethod without binding flags finds only public members, which is why the Filter
            // methods are public. Import turns each MethodInfo into a reference usable in the
            // patched method's IL.
            var chase = il.Import(typeof(BraceTauntHooks).GetMethod(nameof(FilterForcedChase)));
            var moveType = il.Import(typeof(BraceTauntHooks).GetMethod(nameof(FilterMovementType)));
            var cliff = il.Import(typeof(BraceTauntHooks).GetMethod(nameof(FilterWalkOffCliff)));

            // 1) The `HasBuff(TearGasBerserk)` call whose result decides the forced chase.
            var berserkCalls = il.Instrs.Where(instruction => instruction.OpCode == OpCodes.Ldsfld
                && instruction.Operand is FieldReference refOperand && refOperand.Name == "TearGasBerserk"
                && refOperand.DeclaringType?.FullName == "RoR2.DLC4Content/Buffs" && il.Target(instruction.Next).Is("RoR2.CharacterBody", "HasBuff")).Select(i => i.Next).ToList();

            // Where the branch on that result rejoins, the movement type it stored is filtered.
            var moveTypeStores = new List<(Instruction Store, int Slot)>();
            // A berserk test counts only if the HasBuff call is directly followed by a brfalse.
            // That branch's target is taken as the point where both paths rejoin.
            foreach (var call in berserkCalls)
            {
                var branch = call.Next;
                Instruction after = null;
                if (branch != null && branch.MatchBrfalse(out var skip) && skip.Target != null)
                    after = skip.Target;

                int slot = -1;
                if (after != null)
                {
                    int steps = 0;
                    // The scan stops after 64 instructions or at the rejoin point. If several
                    // MovementType locals are stored, the last one overwrites slot.
                    for (var it = branch.Next; it != null && it != after && steps < 64; it = it.Next, steps++)
                        if (it.MatchStloc(out int local) && local >= 0 && local < il.Body.Variables.Count
                            && il.Body.Variables[local].VariableType.FullName == "RoR2.CharacterAI.AISkillDriver/MovementType")
                        {
                            slot = local;
                        }
                }
                // The call site is recorded only when both the rejoin point and a MovementType
                // store were found.
                if (after != null && slot >= 0)
                    moveTypeStores.Add((after, slot));
            }

            // 2) Every store to LocalNavigator.allowWalkOffCliff.
            var cliffStores = il.Instrs.Where(instruction => instruction.OpCode == OpCodes.Stfld
                && instruction.Operand is FieldReference refOperand && refOperand.Name == nameof(RoR2.LocalNavigator.allowWalkOffCliff)
                && refOperand.DeclaringType?.FullName == "RoR2.LocalNavigator").ToList();

            var cur = new ILCursor(il);

            foreach (var instruction in berserkCalls)
            {
                cur.Goto(instruction, MoveType.After);
                // HasBuff's bool is already on the stack. Pushing the state (arg 0) and calling
                // FilterForcedChase replaces that bool with the filtered one before the branch
                // reads it.
                cur.Emit(OpCodes.Ldarg_0);
                cur.Emit(OpCodes.Call, chase);
            }

            foreach (var (store, slot) in moveTypeStores)
            {
                cur.Goto(store, MoveType.Before);
                // These four instructions load the local, pass it with the state through
                // FilterMovementType, and write the result back into the same slot.
                cur.Emit(OpCodes.Ldloc, il.Body.Variables[slot]);
                cur.Emit(OpCodes.Ldarg_0);
                cur.Emit(OpCodes.Call, moveType);
                cur.Emit(OpCodes.Stloc, il.Body.Variables[slot]);
            }

            foreach (var instruction in cliffStores)
            {
                cur.Goto(instruction, MoveType.Before);
                // At a stfld the value to store is on top of the stack. FilterWalkOffCliff takes
                // that value and the state and leaves the filtered bool in its place.
                cur.Emit(OpCodes.Ldarg_0);
                cur.Emit(OpCodes.Call, cliff);
            }

            // The order must match the site tuples passed to Patch in Init.
            return new[] { berserkCalls.Count, moveTypeStores.Count, cliffStores.Count };
        }

        /// <summary>
        /// Wraps the `skillDriver.maxDistanceSqr` read of the range test inside
        /// BaseAI.GameObjectPassesSkillDriverFilters with FilterMaxDistanceSqr.
        /// </summary>
        private static int WrapMaxDistance(ILContext il)
        {
            var filter = il.Import(typeof(BraceTauntHooks).GetMethod(nameof(FilterMaxDistanceSqr)));

            // Each call to the getter counts as a read, matched by its declaring type and method
            // name.
            var reads = il.Instrs.Where(instruction => il.Target(instruction).Is(
                "RoR2.CharacterAI.AISkillDriver", "get_maxDistanceSqr")).ToList();
            if (reads.Count > 1)
            {
                Log.Warning($"BraceTauntHooks: {reads.Count} maxDistanceSqr reads in GameObjectPassesSkillDriverFilters; only the last (the range test) is patched.");
                // Only the last read is kept, so the return value is at most 1.
                reads = new List<Instruction> { reads[reads.Count - 1] };
            }

            var cur = new ILCursor(il);
            foreach (var instruction in reads)
            {
                cur.Goto(instruction, MoveType.After);
                cur.Emit(OpCodes.Ldarg_0);
                // Argument 1 must be the BaseAI.Target parameter that FilterMaxDistanceSqr
                // expects. The emitted call leaves its float exactly where the getter's result
                // was.
                cur.Emit(OpCodes.Ldarg_1);
                cur.Emit(OpCodes.Call, filter);
            }
            // A result of 0 means the range test is left unpatched; Patch then logs it as missing.
            return reads.Count;
        }
    }
}
