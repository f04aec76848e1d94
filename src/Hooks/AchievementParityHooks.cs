/*
 * At game load, walks each non-null registered achievement's type and server tracker type, their
 * base types up to the achievement base classes, and their nested types. It scans the raw IL of
 * each concrete method for a call that resolves to an Inventory item-count read. For each match it
 * installs an IL hook that hands the body to StatHooks.RetargetItemCounts. Per-method retarget
 * counts collect in the shared sites dictionary, which drives the load-time log and the Summary,
 * HookedList and HookedMethodsOf reports. Failures at each stage are counted or logged, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using HG;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.Achievements;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Achievement parity. Every method of the achievement and server tracker types (nested types
    /// included) whose IL calls Inventory.GetItemCountEffective or Inventory.GetItemCount with an
    /// ItemDef or ItemIndex is hooked, and its item reads are retargeted through
    /// StatHooks.RetargetItemCounts, so achievements count Phainon's converted items.
    /// </summary>
    internal static class AchievementParityHooks
    {
        /// <summary>
        /// DeclaredOnly limits each type's scan to its own methods; inherited methods are still
        /// reached because CollectTypes adds each base type to the set separately.
        /// </summary>
        private const BindingFlags MethodFlags = BindingFlags.Static | BindingFlags.Instance
                                                 | BindingFlags.Public | BindingFlags.NonPublic
                                                 | BindingFlags.DeclaredOnly;
        private const BindingFlags NestedFlags = BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Holds the ILHook objects that are kept; only hooks that retargeted at least one read are
        /// added here.
        /// </summary>
        private static readonly List<ILHook> hooks = new List<ILHook>();
        /// <summary>
        /// Maps a hooked method to its number of retargeted reads. The IL manipulator writes it and
        /// Hook reads it; Hook removes entries whose count is zero or -1.
        /// </summary>
        private static readonly Dictionary<MethodBase, int> sites = new Dictionary<MethodBase, int>();
        /// <summary>
        /// The key pairs module and token because the same token number names different members in
        /// different modules; misses are cached as false too.
        /// </summary>
        private static readonly Dictionary<(Module, int), bool> readCache =
            new Dictionary<(Module, int), bool>();
        /// <summary>
        /// Set once the load-time scan completes; until then Summary reports that it has not run.
        /// </summary>
        private static bool ran;
        private static int defCount;
        private static int typeCount;
        private static int methodCount;
        private static int failedCount;
        private static int skippedCount;
        private static long elapsedMs;

        internal static void Init()
        {
            // The scan is deferred to the game's load event rather than run during Init.
            RoR2Application.onLoad += HookAchievements;
        }

        private static void HookAchievements()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // A null def array is treated as empty, which ends in the error log because no
                // sites are found.
                var defs = AchievementManager.achievementDefs ?? Array.Empty<AchievementDef>();
                // These sets dedupe types reached from several achievements, such as a shared base
                // class, so each type is scanned once.
                var types = new HashSet<Type>();
                var skipped = new HashSet<Type>();
                foreach (var def in defs)
                {
                    if (def == null)
                    {
                        continue;
                    }
                    // Either type may be null; CollectTypes then adds nothing for it.
                    CollectTypes(def.type, types, skipped);
                    CollectTypes(def.serverTrackerType, types, skipped);
                }
                var matches = new List<MethodInfo>();
                var scanned = 0;
                foreach (var type in types)
                {
                    MethodInfo[] methods;
                    try
                    {
                        methods = type.GetMethods(MethodFlags);
                    }
                    catch (Exception)
                    {
                        // A type whose methods can't be enumerated is counted as skipped instead
                        // of aborting the whole scan.
                        skipped.Add(type);
                        continue;
                    }
                    foreach (var method in methods)
                    {
                        var il = MethodIl(method);
                        if (il == null)
                        {
                            continue;
                        }
                        // Counts only methods that had IL to scan; this becomes the
                        // methods-scanned figure.
                        scanned++;
                        if (ReadsItemCount(method, il))
                        {
                            matches.Add(method);
                        }
                    }
                }
                // Counts matches whose hook threw or whose retarget threw; a match with nothing
                // left to retarget does not count as failed.
                var failed = 0;
                foreach (var method in matches)
                {
                    if (!Hook(method))
                    {
                        failed++;
                    }
                }
                stopwatch.Stop();
                // The stats are stored before the sites check so that Counts() in the error
                // message reflects this run.
                defCount = defs.Length;
                typeCount = types.Count;
                methodCount = scanned;
                failedCount = failed;
                skippedCount = skipped.Count;
                elapsedMs = stopwatch.ElapsedMilliseconds;
                ran = true;
                // An empty dictionary means no kept hook retargeted anything.
                if (sites.Count == 0)
                {
                    Log.Error("AchievementParityHooks: no item-count read found in any achievement "
                              + "type (game update?); achievements that count a converted item "
                              + "never fire on Phainon (" + Counts() + ").");
                    return;
                }
                Log.Info("AchievementParityHooks: " + Summary());
                Log.Debug("AchievementParityHooks: hooked " + string.Join(", ", HookedList()));
            }
            catch (Exception e)
            {
                Log.Error("AchievementParityHooks: the achievement scan failed; "
                          + "achievements that count a converted item never fire on Phainon: " + e);
            }
        }

        /// <summary>
        /// Adds the type and its base types, with their nested types, up to the achievement base
        /// classes.
        /// </summary>
        private static void CollectTypes(Type root, HashSet<Type> types, HashSet<Type> skipped)
        {
            // Climbs the inheritance chain; e.g. for A : B : BaseAchievement it adds A and B, then
            // stops, so the shared base classes are never scanned.
            var current = root;
            while (current != null && current != typeof(object)
                   && current != typeof(BaseAchievement)
                   && current != typeof(BaseServerAchievement))
            {
                AddWithNested(current, types, skipped);
                // BaseOf returns null when reading the base type throws, which ends the loop.
                current = BaseOf(current, skipped);
            }
        }

        private static Type BaseOf(Type type, HashSet<Type> skipped)
        {
            try
            {
                return type.BaseType;
            }
            catch (Exception)
            {
                skipped.Add(type);
                return null;
            }
        }

        private static void AddWithNested(Type type, HashSet<Type> types, HashSet<Type> skipped)
        {
            // Generic types are left out along with their nested types. A false result from
            // types.Add means the type was already reached, which also stops repeated recursion.
            if (type.IsGenericType || !types.Add(type))
            {
                return;
            }
            Type[] nested;
            try
            {
                nested = type.GetNestedTypes(NestedFlags);
            }
            catch (Exception)
            {
                skipped.Add(type);
                return;
            }
            foreach (var child in nested)
            {
                AddWithNested(child, types, skipped);
            }
        }

        /// <summary>
        /// The raw IL of a non-abstract, non-generic method, or null.
        /// </summary>
        private static byte[] MethodIl(MethodInfo method)
        {
            try
            {
                // Abstract and open generic methods give null and are therefore never scanned or
                // hooked.
                if (method.IsAbstract || method.ContainsGenericParameters)
                {
                    return null;
                }
                var il = method.GetMethodBody()?.GetILAsByteArray();
                // An empty IL array is treated like a missing body, so callers see either null or
                // non-empty IL.
                return il != null && il.Length > 0 ? il : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for call/callvirt instructions whose MemberRef or MethodDef token resolves to an
        /// item-count read; resolutions are cached per module and token.
        /// </summary>
        private static bool ReadsItemCount(MethodInfo method, byte[] il)
        {
            var module = method.Module;
            // The bound keeps the four operand bytes after the opcode byte inside the array.
            for (var i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x28 && il[i] != 0x6F)
                {
                    continue; // call / callvirt
                }
                // The operand is a little-endian 32-bit metadata token; e.g. bytes 01 00 00 0A
                // give 0x0A000001, with table byte 0x0A and row 1.
                var token = il[i + 1] | (il[i + 2] << 8) | (il[i + 3] << 16) | (il[i + 4] << 24);
                var table = (token >> 24) & 0xFF;
                if (table != 0x0A && table != 0x06)
                {
                    continue; // MemberRef / MethodDef
                }
                // The first matching call ends the scan, since one read is enough for the method
                // to be hooked.
                if (IsItemCountRead(module, token))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsItemCountRead(Module module, int token)
        {
            var key = (module, token);
            if (readCache.TryGetValue(key, out var cached))
            {
                return cached;
            }
            var result = false;
            try
            {
                // Any exception while resolving or inspecting the callee is cached as not a read.
                var callee = module.ResolveMethod(token);
                if (callee != null && callee.DeclaringType == typeof(Inventory)
                    && (callee.Name == "GetItemCountEffective" || callee.Name == "GetItemCount"))
                {
                    var parameters = callee.GetParameters();
                    // Only one-argument overloads taking ItemDef or ItemIndex match; other
                    // overloads with these names are ignored.
                    result = parameters.Length == 1
                             && (parameters[0].ParameterType == typeof(ItemDef)
                                 || parameters[0].ParameterType == typeof(ItemIndex));
                }
            }
            catch (Exception)
            {
                result = false;
            }
            readCache[key] = result;
            return result;
        }

        /// <summary>
        /// The hook is kept only if it retargeted at least one read; a method with no read left
        /// to retarget is not a failure.
        /// </summary>
        private static bool Hook(MethodInfo method)
        {
            var name = Describe(method);
            try
            {
                // The next line reads sites right after construction, so it depends on the
                // manipulator having run inside the ILHook constructor; if no entry was written,
                // the count falls back to -1.
                var hook = new ILHook(method, il => sites[method] = Retarget(il, name), HookOrder.LastConfig);
                var count = sites.TryGetValue(method, out var found) ? found : -1;
                if (count > 0)
                {
                    hooks.Add(hook);
                    return true;
                }
                // Example: a count of 0 disposes the hook and returns true, because there was
                // nothing to retarget; a count of -1 disposes it and returns false.
                hook.Dispose();
                sites.Remove(method);
                return count == 0;
            }
            catch (Exception e)
            {
                // Drops any count written before the throw, so the reports never list a method
                // that isn't hooked.
                sites.Remove(method);
                Log.Error($"AchievementParityHooks: could not hook {name}; it keeps reading 0 for "
                          + "Phainon's converted items: " + e);
                return false;
            }
        }

        /// <summary>
        /// The number of retargeted reads, or -1 when the retarget threw.
        /// </summary>
        private static int Retarget(ILContext il, string name)
        {
            try
            {
                return StatHooks.RetargetItemCounts(il, true);
            }
            catch (Exception e)
            {
                Log.Error($"AchievementParityHooks: retarget of the {name} item reads failed, left as "
                          + "they are: " + e);
                return -1;
            }
        }

        private static string Describe(MethodBase method) =>
            method.DeclaringType?.FullName + "." + method.Name;

        private static string Counts() =>
            $"{defCount} achievements, {typeCount} types, {methodCount} methods scanned, "
            + $"{failedCount} failed, {skippedCount} types skipped, {elapsedMs} ms";

        /// <summary>
        /// Reports the kept methods, the total reads retargeted across them, and the stored
        /// load-time stats.
        /// </summary>
        internal static string Summary() =>
            ran
                ? $"item reads retargeted to ItemGate in {sites.Count} achievement methods "
                  + $"({Sites()} sites; {Counts()})."
                : "not run yet (runs at RoR2Application.onLoad).";

        /// <summary>
        /// Sums the per-method counts; e.g. two methods with 1 and 3 reads give 4 sites.
        /// </summary>
        private static int Sites()
        {
            var total = 0;
            foreach (var count in sites.Values)
            {
                total += count;
            }
            return total;
        }

        /// <summary>
        /// Entries read Type.Method=count and are sorted ordinally, so the output order doesn't
        /// depend on dictionary order.
        /// </summary>
        internal static List<string> HookedList()
        {
            var list = new List<string>(sites.Count);
            foreach (var site in sites)
            {
                list.Add(Describe(site.Key) + "=" + site.Value);
            }
            list.Sort(StringComparer.Ordinal);
            return list;
        }

        /// <summary>
        /// Rebuilds one def's type set the same way the load-time scan does, then keeps the hooked
        /// methods declared in one of those types.
        /// </summary>
        internal static List<string> HookedMethodsOf(AchievementDef def)
        {
            var types = new HashSet<Type>();
            var skipped = new HashSet<Type>();
            CollectTypes(def.type, types, skipped);
            CollectTypes(def.serverTrackerType, types, skipped);
            var list = new List<string>();
            foreach (var site in sites)
            {
                if (site.Key.DeclaringType != null && types.Contains(site.Key.DeclaringType))
                {
                    list.Add(Describe(site.Key) + "=" + site.Value);
                }
            }
            list.Sort(StringComparer.Ordinal);
            return list;
        }
    }
}
