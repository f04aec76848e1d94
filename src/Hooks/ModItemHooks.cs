/*
 * Once the game has loaded, this finds each listed item mod among the loaded assemblies. It reads
 * the mod's DLL with Mono.Cecil to pick methods in the listed namespaces or types that call
 * Inventory.GetItemCount or GetItemCountEffective. Each such method gets an IL hook that swaps
 * those calls for ProcFilter's owner-aware counters. Cecil only yields metadata tokens, and
 * reflection resolves them to the live methods, so reading the file and patching are separate
 * passes. When a Faithful method cannot be patched, a fallback either wraps its damage callback or
 * filters the Inventory passed to it at every caller.
 */
using System;
using System.Collections;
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
    // Every call to RoR2.Inventory.GetItemCount / GetItemCountEffective inside the listed mods' item
    // code is re-pointed at ProcFilter, which counts the converted items as 0 for Phainon.
    internal static class ModItemHooks
    {
        /// <summary>
        /// A prefix matches a namespace exactly, any namespace below it, or the full name of a
        /// top-level type, which is how entries such as "Faithful.TargetingMatrix" pick out single
        /// classes; an assembly that is not loaded is reported as not installed.
        /// </summary>
        private static readonly (string Assembly, string[] Namespaces)[] Targets = new[]
        {
            ("Starstorm2", new[] { "SS2.Items" }),
            ("RiskyMod", new[] { "RiskyMod.Items" }),
            ("EnemiesReturns", new[] { "EnemiesReturns.Items" }),
            ("SwanSongExtended", new[] { "SwanSongExtended.Items", "SwanSongExtended.Changes" }),
            ("RiskOfRuinaMod", new[] { "RiskOfRuinaMod.Modules.Items" }),
            ("ZetAspects", new[] { "TPDespair.ZetAspects.EffectHooks" }),
            ("ClassicItemsReturns", new[] { "ClassicItemsReturns.Items" }),
            ("Starstorm2Unofficial", new[] { "Starstorm2Unofficial.Cores.Items", "SS2Item" }),
            ("SupplyDrop", new[] { "SupplyDrop.Items.ItemBase" }),
            ("Faithful", new[] { "Faithful.TargetingMatrix", "Faithful.AppraisersEye", "Faithful.NoxiousSlime" }),
            ("Aetherium", new[] { "Aetherium.Items.ItemBase", "Aetherium.Items.Tier3.WitchesRing" }),
            ("vanillaVoid", new[]
            {
                "vanillaVoid.Items.ItemBase", "vanillaVoid.Items.CryoCanister", "vanillaVoid.Items.ExeBlade",
                "vanillaVoid.Items.CorrosiveCore", "vanillaVoid.Items.ExtraterrestrialExhaust",
                "vanillaVoid.Items.ExhaustHandler", "vanillaVoid.Items.CrystalLotus"
            }),
            ("Sandswept", new[] { "Sandswept.Items.ItemBase", "Sandswept.Items.Greens.SacrificialBand" }),
            ("Cloudburst", new[] { "Cloudburst.Items" }),
            ("TooManyItems", new[] { "TooManyItems.Items" }),
            ("LoLItems", new[] { "LoLItems" }),
            ("EXPEDITION", new[] { "ExpeditionDemo.ItemBase" }),
            ("BubbetsItems", new[] { "BubbetsItems.Items" }),
            ("Augmentum", new[] { "Augmentum.Modules.Pickups.Items.Tier2" }),
            ("ChensGradiusMod", new[] { "Chen.GradiusMod.Items.ItemBase" })
        };

        // Faithful methods that are covered from outside when they cannot be patched: the accessor
        // field on Faithful.Faithful is null when the item is disabled
        private static readonly (string DeclaringType, string Method, string Accessor, bool Nested)[] FaithfulFallbacks = new[]
        {
            ("Faithful.NoxiousSlime", "OnDamageDealt", "noxiousSlime", true),
            ("Faithful.TargetingMatrix", "GetTargetCapacity", "targetingMatrix", false),
            ("Faithful.TargetingMatrix", "GetTargetsPerKill", "targetingMatrix", false)
        };

        /// <summary>
        /// Only hooks whose Apply succeeded are added here, which keeps them referenced for the
        /// session.
        /// </summary>
        private static readonly List<ILHook> hooks = new List<ILHook>();
        /// <summary>
        /// Item indexes already logged by NoteSuppressed; HashSet.Add returning false is what
        /// suppresses repeat log lines.
        /// </summary>
        private static readonly HashSet<ItemIndex> noted = new HashSet<ItemIndex>();
        /// <summary>
        /// Kept apart from noted, so the same item can be logged once on each path.
        /// </summary>
        private static readonly HashSet<ItemIndex> fallbackNoted = new HashSet<ItemIndex>();

        internal static void Init()
        {
            // Patching is deferred to onLoad so the assembly lookup in PatchAll sees mods loaded
            // after this one and item defs carry their catalog indexes.
            RoR2Application.onLoad += PatchAll;
        }

        /// <summary>
        /// Logs the item's name, or the raw index when ItemCatalog has no def, only the first time
        /// an index is seen; later calls with that index do nothing.
        /// </summary>
        internal static void NoteSuppressed(ItemIndex index)
        {
            if (noted.Add(index))
            {
                ItemDef def = ItemCatalog.GetItemDef(index);
                Log.Info("ModItemHooks: " + (def ? def.name : index.ToString()) +
                         " read as 0 for Phainon in another mod's item code (first time this session).");
            }
        }

        /// <summary>
        /// A failing assembly is caught and reported as "name failed" without stopping the rest;
        /// the final line joins every result, e.g. "RiskyMod 12 methods, 15 reads; not installed:
        /// Aetherium, Cloudburst".
        /// </summary>
        private static void PatchAll()
        {
            List<string> report = new List<string>();
            List<string> missing = new List<string>();

            foreach ((string assemblyName, string[] namespaces) in Targets)
            {
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);

                if (assembly == null)
                {
                    missing.Add(assemblyName);
                    continue;
                }

                try
                {
                    report.Add(PatchAssembly(assembly, namespaces));
                }
                catch (Exception ex)
                {
                    Log.Error($"ModItemHooks: could not scan {assemblyName}, its items stay on for Phainon: {ex}");
                    report.Add(assemblyName + " failed");
                }
            }

            if (missing.Count > 0)
                report.Add("not installed: " + string.Join(", ", missing));

            Log.Info("ModItemHooks: converted items read 0 for Phainon in other mods' item code: " +
                     string.Join("; ", report) + ".");
        }

        /// <summary>
        /// Returns a line such as "SupplyDrop 4 methods, 6 reads, 1 failed (1 covered from
        /// outside)": methods counts hooks that applied, reads counts rewritten call sites, and
        /// covered is a subset of failed.
        /// </summary>
        private static string PatchAssembly(Assembly assembly, string[] namespaces)
        {
            string assemblyName = assembly.GetName().Name;

            // Collect metadata tokens (plain ints, no IL references) and patch in a second pass
            List<(int Token, string Caller)> candidates = new List<(int, string)>();

            using (AssemblyDefinition asm = AssemblyDefinition.ReadAssembly(assembly.Location))
            {
                foreach (TypeDefinition type in asm.MainModule.GetTypes())
                {
                    // Generic types, generic methods, constructors and bodiless methods are
                    // skipped; a method qualifies when any instruction is an instance call to a
                    // matching Inventory counter.
                    if (type.HasGenericParameters || !InNamespaces(type, namespaces)) continue;

                    foreach (MethodDefinition method in type.Methods)
                    {
                        if (method.HasBody && !method.HasGenericParameters && !method.IsConstructor &&
                            method.Body.Instructions.Any(IsItemCountCall))
                        {
                            // A Cecil token read from the same file equals the runtime metadata
                            // token, which lets ResolveMethod below find the loaded method after
                            // the Cecil reader is disposed.
                            candidates.Add((method.MetadataToken.ToInt32(), $"{type.Name}.{method.Name}"));
                        }
                    }
                }
            }

            int patched = 0;
            int reads = 0;
            int failed = 0;
            int covered = 0;
            List<string> detail = new List<string>();

            foreach ((int token, string caller) in candidates)
            {
                MethodBase method = null;

                try
                {
                    // Assigned before Install so the catch can hand the resolved method to
                    // CoverFromOutside; if resolving itself throws, method stays null and no cover
                    // is tried.
                    method = assembly.ManifestModule.ResolveMethod(token);
                    int count = 0;
                    // The manipulator runs inside Install's Apply, so count holds this method's
                    // rewritten sites by the time the next lines read it.
                    Install(method, il => count = RetargetItemCountCalls(il));
                    patched++;
                    reads += count;
                    detail.Add($"{caller} x{count}");
                }
                catch (Exception ex)
                {
                    failed++;
                    Log.Debug($"ModItemHooks: {assemblyName}: {caller} failed: {ex}");

                    string problem = null;
                    string cover = method != null ? CoverFromOutside(assembly, method, out problem) : null;

                    if (cover != null)
                    {
                        covered++;
                        Log.Info($"ModItemHooks: {assemblyName}: could not patch {caller} " +
                                 $"({ex.GetType().Name}: {ex.Message}), covered from outside instead: {cover}.");
                    }
                    else
                    {
                        Log.Warning($"ModItemHooks: {assemblyName}: could not patch {caller}, left as is: " +
                                    $"{ex.GetType().Name}: {ex.Message}" + (problem != null ? $" (covering it from outside failed too: {problem})" : ""));
                    }
                }
            }

            Log.Debug($"ModItemHooks: {assemblyName}: {string.Join(", ", detail)}");
            return $"{assemblyName} {patched} methods, {reads} reads" +
                   (failed > 0 ? $", {failed} failed" + (covered > 0 ? $" ({covered} covered from outside)" : "") : "");
        }

        /// <summary>
        /// ManualApply makes the hook be built unapplied, so a failure in Apply (including the
        /// manipulator throwing) surfaces here. The half-built hook is then disposed, with any
        /// dispose error only logged at debug, and the original exception is rethrown to the
        /// caller.
        /// </summary>
        private static void Install(MethodBase method, ILContext.Manipulator manipulator)
        {
            var config = HookOrder.LastConfig;
            config.ManualApply = true;
            ILHook hook = new ILHook(method, manipulator, ref config);

            // Dispose the hook when Apply fails, then rethrow
            try
            {
                hook.Apply();
            }
            catch
            {
                try
                {
                    hook.Dispose();
                }
                catch (Exception disposeEx)
                {
                    Log.Debug($"ModItemHooks: removing the failed hook on {method.Name} threw too: {disposeEx.GetType().Name}: {disposeEx.Message}");
                }
                throw;
            }

            hooks.Add(hook);
        }

        /// <summary>
        /// Acts only for Faithful and only for FaithfulFallbacks entries matched on both method
        /// name and declaring type's full name; any other method returns null with problem left
        /// null, giving a plain warning. Returns how the method is covered, or null with problem
        /// set when covering threw.
        /// </summary>
        private static string CoverFromOutside(Assembly assembly, MethodBase failed, out string problem)
        {
            problem = null;
            if (assembly.GetName().Name != "Faithful") return null;

            try
            {
                string declaring = failed.DeclaringType?.FullName;

                foreach ((string dt, string method, string accessor, bool nested) in FaithfulFallbacks)
                {
                    if (failed.Name != method || declaring != dt) continue;

                    Type faithful = assembly.GetType("Faithful.Faithful", true);
                    object item = faithful.GetField(accessor, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
                    // Returning text rather than null makes PatchAssembly count this method as
                    // covered.
                    if (item == null)
                        return $"Faithful.{accessor} is null (item disabled in Faithful), nothing calls it";

                    ItemIndex index = FaithfulItemIndex(item);
                    // Entries with Nested set are handled through the damage callback list; the
                    // others filter the Inventory at each call site of the method.
                    return nested ? WrapDamageDealtCallback(assembly, failed, item, index)
                        : FilterInventoryAtCallers(assembly, dt, method, index);
                }
            }
            catch (Exception ex)
            {
                problem = $"{ex.GetType().Name}: {ex.Message}";
                Log.Debug($"ModItemHooks: Faithful: covering {failed.Name} from outside failed: {ex}");
            }
            return null;
        }

        // The item index comes from the item's MainItem.itemDef
        private static ItemIndex FaithfulItemIndex(object item)
        {
            object mainItem = item.GetType()
                .GetProperty("MainItem", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(item);
            ItemDef def = mainItem?.GetType()
                .GetField("itemDef", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(mainItem) as ItemDef;

            // A missing property or field, a null def or an unassigned index all end here;
            // CoverFromOutside catches the exception and reports it as the problem.
            if (!def || def.itemIndex == ItemIndex.None)
                throw new InvalidOperationException($"no item index on {item.GetType().FullName}.MainItem.itemDef");
            return def.itemIndex;
        }

        // Replaces the callbacks bound to this Faithful method with wrappers that only run them
        // when the attacker's owner counts the item
        private static string WrapDamageDealtCallback(Assembly assembly, MethodBase failed, object item, ItemIndex index)
        {
            IList callbacks = (IList)assembly.GetType("Faithful.Behaviour", true)
                .GetField("onDamageDealtCallbacks", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

            int wrapped = 0;
            for (int i = 0; i < callbacks.Count; i++)
            {
                // A delegate matches when its target is this item instance and its method has the
                // failed method's token in the same module, which identifies the method without
                // relying on reflection object identity.
                if (callbacks[i] is Delegate d && d.Target == item &&
                    d.Method.MetadataToken == failed.MetadataToken && d.Method.Module == failed.Module)
                {
                    // Rebinding as Action<DamageReport> requires the callback to take one
                    // DamageReport and return void, otherwise CreateDelegate throws and the cover
                    // fails; the replacement keeps the list's own delegate type, bound to the
                    // wrapper's Invoke, at the same position.
                    OwnerFilteredCallback wrapper = new OwnerFilteredCallback(
                        (Action<DamageReport>)Delegate.CreateDelegate(typeof(Action<DamageReport>), d.Target, d.Method), index);
                    callbacks[i] = Delegate.CreateDelegate(d.GetType(), wrapper, typeof(OwnerFilteredCallback).GetMethod(nameof(OwnerFilteredCallback.Invoke)));
                    wrapped++;
                }
            }

            // Thrown so CoverFromOutside reports an unmatched callback as a problem rather than as
            // covered.
            if (wrapped == 0) throw new InvalidOperationException("its callback is not in Behaviour.onDamageDealtCallbacks");
            return $"{wrapped} onDamageDealt callback wrapped";
        }

        /// <summary>
        /// Logs only when the inventory really holds the item (effective count above 0), so a skip
        /// for an attacker without the item stays silent; the Contains test first keeps later calls
        /// to one hash lookup.
        /// </summary>
        private static void NoteFallback(string path, Inventory inv, ItemIndex index)
        {
            if (!fallbackNoted.Contains(index) && inv && inv.GetItemCountEffective(index) > 0 && fallbackNoted.Add(index))
            {
                ItemDef def = ItemCatalog.GetItemDef(index);
                Log.Info("ModItemHooks: " + (def ? def.name : index.ToString()) +
                         " read as 0 for Phainon through the fallback (" + path + ", first time this session).");
            }
        }

        internal sealed class OwnerFilteredCallback
        {
            private readonly Action<DamageReport> inner;
            private readonly ItemIndex index;

            internal OwnerFilteredCallback(Action<DamageReport> inner, ItemIndex index)
            {
                this.inner = inner;
                this.index = index;
            }

            public void Invoke(DamageReport report)
            {
                // A report without an attacker master gives a null inventory, which is passed to
                // ProcFilter as is.
                CharacterMaster owner = report?.attackerMaster;
                Inventory inv = owner ? owner.inventory : null;

                // The callback runs only when ProcFilter counts the item for the attacker's owner;
                // otherwise it is skipped for this report.
                if (ProcFilter.GetItemCountForOwnerIndex(inv, index) > 0)
                    inner(report);
                else
                    ModItemHooks.NoteFallback("onDamageDealt callback", inv, index);
            }
        }

        // The inventory is filtered at the call sites: before each call to the method, the
        // inventory argument on top of the stack is passed through InventoryIfCounted
        private static string FilterInventoryAtCallers(Assembly assembly, string type, string method, ItemIndex index)
        {
            // Every type in the assembly is searched here, not only the Targets namespaces.
            List<(int Token, string Caller)> callers = new List<(int, string)>();

            using (AssemblyDefinition asm = AssemblyDefinition.ReadAssembly(assembly.Location))
            {
                foreach (TypeDefinition t in asm.MainModule.GetTypes())
                {
                    foreach (MethodDefinition m in t.Methods)
                    {
                        if (!m.HasBody || t.HasGenericParameters || m.HasGenericParameters) continue;
                        if (m.Body.Instructions.Any(i => i.MatchCallOrCallvirt(out MethodReference target) && IsInventoryCall(target, type, method)))
                            callers.Add((m.MetadataToken.ToInt32(), $"{t.Name}.{m.Name}"));
                    }
                }
            }

            if (callers.Count == 0) throw new InvalidOperationException("no callers found");

            MethodInfo filter = typeof(ModItemHooks).GetMethod(nameof(InventoryIfCounted));
            List<string> detail = new List<string>();
            bool all = true;

            foreach ((int token, string caller) in callers)
            {
                int count = 0;
                try
                {
                    Install(assembly.ManifestModule.ResolveMethod(token), IL =>
                    {
                        count = 0;
                        ILCursor cursor = new ILCursor(IL);
                        while (cursor.TryGotoNext(MoveType.Before,
                            i => IsInventoryCall(IlCalls.Target(IL, i), type, method)))
                        {
                            // The Inventory argument is already on top of the stack; pushing the
                            // index and calling InventoryIfCounted(inv, index) replaces it with
                            // the Inventory or null, which the original call then consumes.
                            cursor.Emit(OpCodes.Ldc_I4, (int)index);
                            cursor.Emit(OpCodes.Call, filter);
                            // Steps past the original call so the next search starts after it
                            // instead of finding it again.
                            cursor.Index++;
                            count++;
                        }
                    });
                    all &= count > 0;
                    detail.Add($"{caller} x{count}");
                }
                catch (Exception ex)
                {
                    all = false;
                    detail.Add($"{caller} failed ({ex.GetType().Name}: {ex.Message})");
                }
            }

            // A caller that threw or had no site rewritten fails the whole cover, which
            // CoverFromOutside reports as a problem; hooks already applied to other callers stay
            // installed.
            if (!all) throw new InvalidOperationException("not every caller took the filter: " + string.Join(", ", detail));
            return $"Inventory argument filtered at " + string.Join(", ", detail);
        }

        private static bool IsInventoryCall(MethodReference m, string type, string method)
        {
            return IlCalls.Is(m, type, method) && m.Parameters.Count == 1 &&
                   m.Parameters[0].ParameterType.FullName == "RoR2.Inventory";
        }

        // Keeps the Inventory when its owner counts the item, and null when it does not
        public static Inventory InventoryIfCounted(Inventory inv, int index)
        {
            // The index arrives as the int pushed with ldc.i4 at the call site and is cast back to
            // ItemIndex here.
            if (ProcFilter.GetItemCountForOwnerIndex(inv, (ItemIndex)index) > 0) return inv;
            NoteFallback("Inventory filter at the callers", inv, (ItemIndex)index);
            return null;
        }

        /// <summary>
        /// Nested types, including compiler-generated closure and iterator classes, are judged by
        /// their outermost type. For example, "SS2.Items" matches namespace SS2.Items.Foo but not
        /// SS2.ItemsExtra.
        /// </summary>
        private static bool InNamespaces(TypeDefinition type, string[] namespaces)
        {
            TypeDefinition top = type;
            while (top.DeclaringType is TypeDefinition parent) top = parent;
            string ns = top.Namespace ?? string.Empty;

            return namespaces.Any(prefix => ns == prefix || ns.StartsWith(prefix + ".") || top.FullName == prefix);
        }

        private static bool IsItemCountCall(Instruction instr)
        {
            return instr.MatchCallOrCallvirt(out MethodReference m) && ParamTypeOfItemCount(m) != null;
        }

        /// <summary>
        /// Returns the parameter type name that picks the replacement overload, or null unless the
        /// call is an instance GetItemCount or GetItemCountEffective on RoR2.Inventory taking
        /// exactly one ItemDef or ItemIndex.
        /// </summary>
        private static string ParamTypeOfItemCount(MethodReference method)
        {
            if (method == null ||
                (method.Name != "GetItemCount" && method.Name != "GetItemCountEffective") ||
                !method.HasThis ||
                method.DeclaringType == null ||
                method.DeclaringType.FullName != "RoR2.Inventory" ||
                method.Parameters.Count != 1)
                return null;

            string param = method.Parameters[0].ParameterType.FullName;
            return (param == "RoR2.ItemDef" || param == "RoR2.ItemIndex") ? param : null;
        }

        /// <summary>
        /// Rewrites each matching call in place: the Inventory receiver and argument already on the
        /// stack become the static ProcFilter method's two arguments, so no instructions are added.
        /// The opcode becomes call because callvirt cannot target a static method. The return value
        /// is the number of sites changed.
        /// </summary>
        private static int RetargetItemCountCalls(ILContext il)
        {
            MethodReference itemDefOverload =
                il.Import(typeof(ProcFilter).GetMethod(nameof(ProcFilter.GetItemCountForOwner)));
            MethodReference indexOverload =
                il.Import(typeof(ProcFilter).GetMethod(nameof(ProcFilter.GetItemCountForOwnerIndex)));

            int count = 0;

            foreach (var instr in il.Instrs)
            {
                string param = ParamTypeOfItemCount(IlCalls.Target(il, instr));
                if (param != null)
                {
                    instr.OpCode = OpCodes.Call;
                    instr.Operand = param == "RoR2.ItemDef" ? itemDefOverload : indexOverload;
                    count++;
                }
            }

            return count;
        }
    }
}
