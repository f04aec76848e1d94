/*
 * After the game loads, this looks up ItemQualities by reflection and maps each converted item to
 * its quality group. It hooks refreshBodyQualityBehaviors so its GetItemCountsEffective call goes
 * through FilterQualityCounts, which returns default counts for those groups when the body is
 * Phainon. The original counter is stored once as a typed delegate in QualityCountsCache, closed
 * over ItemQualities' group and counts types, so the filter calls it without reflection. A missing
 * API or any exception leaves ItemQualities unpatched and is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Content;
using PhainonMod.Core;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
    // Keeps ItemQualities' quality behaviours of the converted items off on Phainon by filtering
    // the quality counts its body behaviour refresh reads
    internal static class QualityHooks
    {
        private const string AssemblyName = "ItemQualities";
        private const string BehaviourType = "ItemQualities.Items.QualityItemBodyBehavior";
        private const string RefreshMethod = "refreshBodyQualityBehaviors";
        private const string CatalogType = "ItemQualities.QualityCatalog";
        private const string ExtensionsType = "ItemQualities.Utilities.Extensions.InventoryExtensions";
        private const string GroupIndexType = "ItemQualities.ItemQualityGroupIndex";

        /// <summary>
        /// Maps a quality group number to the converted item in it; it is filled once in Patch and
        /// read on every filtered call.
        /// </summary>
        private static readonly Dictionary<int, ItemIndex> suppressedGroups = new Dictionary<int, ItemIndex>();
        private static readonly HashSet<int> noted = new HashSet<int>();

        private static ILHook hook;

        internal static void Init()
        {
            RoR2Application.onLoad += Patch;
        }

        private static void Patch()
        {
            Assembly qualities = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == AssemblyName);
            if (qualities == null)
            {
                Log.Info("QualityHooks: ItemQualities not installed.");
                return;
            }

            try
            {
                Type groupIndex = qualities.GetType(GroupIndexType, true);
                MethodInfo findGroup = qualities.GetType(CatalogType, true).GetMethod("FindItemQualityGroupIndex", new[] { typeof(ItemIndex) });
                MethodInfo counts = qualities.GetType(ExtensionsType, true).GetMethod("GetItemCountsEffective",
                    BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Inventory), groupIndex }, null);
                MethodInfo refresh = qualities.GetType(BehaviourType, true).GetMethod(RefreshMethod, BindingFlags.NonPublic | BindingFlags.Static);
                // GetType with throwOnError covers missing types, but GetMethod returns null
                // instead, which this check catches before anything is hooked.
                if (findGroup == null || counts == null || refresh == null)
                {
                    Log.Error($"QualityHooks: ItemQualities API not found (FindItemQualityGroupIndex {findGroup != null}, " +
                              $"GetItemCountsEffective {counts != null}, {RefreshMethod} {refresh != null}); quality bonuses stay on for Phainon.");
                    return;
                }

                foreach (ItemIndex index in ProcItemTable.ConvertedItems)
                {
                    // Convert.ToInt32 turns the boxed group enum into its number, and negative
                    // results are skipped; when two converted items share a group, the later one's
                    // index is the one kept for logging.
                    int group = Convert.ToInt32(findGroup.Invoke(null, new object[] { index }));
                    if (group >= 0) suppressedGroups[group] = index;
                }

                Type cacheType = typeof(QualityCountsCache<,>).MakeGenericType(groupIndex, counts.ReturnType);
                Type counterType = typeof(Func<,,>).MakeGenericType(typeof(Inventory), groupIndex, counts.ReturnType);
                // This must be set before the hook is installed, since the rewritten refresh calls
                // the filter, which reads original.
                cacheType.GetField("original").SetValue(null, Delegate.CreateDelegate(counterType, counts));

                MethodInfo filter = typeof(QualityHooks).GetMethod(nameof(FilterQualityCounts), BindingFlags.Public | BindingFlags.Static)
                    .MakeGenericMethod(groupIndex, counts.ReturnType);

                int sites = 0;
                hook = new ILHook(refresh, il => sites = Retarget(il, counts, filter), HookOrder.LastConfig);

                string summary = $"QualityHooks: quality behaviours off on Phainon for {suppressedGroups.Count} converted item groups " +
                                 $"({RefreshMethod} {sites} site(s)).";
                // A site count other than exactly one only produces a warning; the hook stays in
                // place.
                if (sites == 1) Log.Info(summary);
                else Log.Warning(summary + " Expected 1 (ItemQualities update?).");
            }
            catch (Exception ex)
            {
                Log.Error($"QualityHooks: could not patch ItemQualities, quality bonuses stay on for Phainon: {ex}");
            }
        }

        /// <summary>
        /// Calls are collected into a list first because the loop then inserts instructions. Before
        /// each call, ldarg.0 pushes the refresh method's first argument, so the stack holds
        /// inventory, group and that argument, matching the filter's (Inventory, TGroup,
        /// CharacterBody).
        /// </summary>
        private static int Retarget(ILContext il, MethodInfo counts, MethodInfo filter)
        {
            MethodReference delegateTarget = il.Import(filter);

            var calls = il.Instrs.Where(i =>
            {
                MethodReference target = IlCalls.Target(il, i);
                return target != null && IlCalls.Is(target, ExtensionsType, counts.Name) &&
                       target.Parameters.Count == 2 && target.Parameters[1].ParameterType.FullName == GroupIndexType;
            }).ToList();

            ILCursor cursor = new ILCursor(il);
            foreach (var instr in calls)
            {
                cursor.Goto(instr, MoveType.Before);

                cursor.Emit(OpCodes.Ldarg_0);
                instr.OpCode = OpCodes.Call;
                instr.Operand = delegateTarget;     // FilterQualityCounts<TGroup, TCounts>
            }
            return calls.Count;
        }

        // Returns the original counts, or empty counts for a converted item's group on Phainon
        public static TCounts FilterQualityCounts<TGroup, TCounts>(Inventory inv, TGroup group, CharacterBody body)
        {
            // The original counts are always computed; only the value returned is replaced.
            TCounts counts = QualityCountsCache<TGroup, TCounts>.original(inv, group);

            if (suppressedGroups.Count > 0 && PhainonContent.IsPhainonBody(body))
            {
                int index = Convert.ToInt32(group);
                if (suppressedGroups.TryGetValue(index, out ItemIndex itemIndex))
                {
                    // Contains is tested first so the reflective QualityStacks runs only until the
                    // group is logged, and a group is logged only once it actually has quality
                    // stacks.
                    if (!noted.Contains(index) && QualityStacks(counts) > 0)
                    {
                        noted.Add(index);
                        ItemDef def = ItemCatalog.GetItemDef(itemIndex);
                        Log.Info($"QualityHooks: {(def ? def.name : itemIndex.ToString())} quality behaviour kept off on Phainon " +
                                 $"({QualityStacks(counts)} quality stack(s); first time this session).");
                    }
                    // Returns default(TCounts), which is zero-filled for a struct and null for a
                    // class.
                    return default;
                }
            }

            return counts;
        }

        /// <summary>
        /// Reads TotalQualityCount by reflection because the counts type is only known at runtime,
        /// and returns 0 for null counts or a missing property.
        /// </summary>
        private static int QualityStacks(object counts)
        {
            PropertyInfo total = counts?.GetType().GetProperty("TotalQualityCount");
            return total != null ? Convert.ToInt32(total.GetValue(counts)) : 0;
        }

        /// <summary>
        /// Each closed pair of type arguments gets its own static field, so the generic filter
        /// reaches the typed original delegate directly.
        /// </summary>
        public static class QualityCountsCache<TGroup, TCounts>
        {
            public static Func<Inventory, TGroup, TCounts> original;
        }
    }
}
