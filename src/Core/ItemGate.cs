/*
 * Hides converted items from vanilla item counting on Phainon bodies while keeping their real
 * counts for the stat folds. BuildGatedIndexes runs once the catalog loads and fixes which indexes
 * are gated: the converted items plus their ItemQualities variants. When a body's inventory
 * changes, the OnInventoryChanged hook turns that inventory's gate on or off before the body
 * recalculates. The UpdateEffectiveItemStacks hook then moves each gated item's count into the
 * inventory's State and zeroes its effective stack. OwnCount and FoldedCount read those parked
 * counts back, and every shared table is replaced whole instead of being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RoR2;
using MonoMod.RuntimeDetour;
using PhainonMod.Content;

namespace PhainonMod.Core
{
    /// <summary>
    /// Per-inventory item-effect gate: on a Phainon body, converted items (and their ItemQualities
    /// variants) have their counts parked on a side table while effectiveItemStacks reads 0, so the
    /// vanilla count functions see a gated item as uncollected and the stat folds read the parked
    /// counts through OwnCount/FoldedCount.
    ///
    /// Counting goes through Inventory.UpdateEffectiveItemStacks. The gate flips in the
    /// CharacterBody.OnInventoryChanged prefix, and the postfix re-fires the inventory's changed
    /// handler, guarded by the refresh flag.
    /// </summary>
    internal static class ItemGate
    {
        // Inventory reference equality, so a destroyed Inventory still matches its own entry.
        private sealed class ReferenceComparer : IEqualityComparer<Inventory>
        {
            public bool Equals(Inventory a, Inventory b) => ReferenceEquals(a, b);
            public int GetHashCode(Inventory inv) => RuntimeHelpers.GetHashCode(inv);
        }

        private static readonly ReferenceComparer Comparer = new ReferenceComparer();

        // Each gated inventory's own counts: the gated items are parked here and
        // effectiveItemStacks reads 0.
        private sealed class State
        {
            internal readonly int[] own;
            /// <summary>
            /// Sized to ItemCatalog.itemCount when the gate turns on, so every read also checks the
            /// index against own.Length.
            /// </summary>
            internal State(int itemCount) => own = new int[itemCount];
        }

        // Volatile: the map is swapped whole, never edited in place.
        private static volatile Dictionary<Inventory, State> gated =
            new Dictionary<Inventory, State>(Comparer);

        // Snapshots swapped whole when the gated items are built.
        private static bool[] gatedFlags = Array.Empty<bool>();
        /// <summary>
        /// Each converted item and each variant appears here once, in build order.
        /// </summary>
        private static ItemIndex[] gatedList = Array.Empty<ItemIndex>();
        // Gated indexes by item tier, for the run summary.
        private static ItemIndex[][] gatedByTier = Array.Empty<ItemIndex[]>();
        private static readonly ItemIndex[] NoIndexes = Array.Empty<ItemIndex>();
        // Per gated item: every quality variant index.
        private static ItemIndex[][] variantsOf = Array.Empty<ItemIndex[]>();

        private const string QualityAssembly = "ItemQualities";
        private const string QualityCatalogType = "ItemQualities.QualityCatalog";
        private static readonly string[] QualityTiers = { "Uncommon", "Rare", "Epic", "Legendary" };

        /// <summary>
        /// Stays false if the UpdateEffectiveItemStacks hook can't be installed; IsGated and
        /// TryGetState then report nothing as gated.
        /// </summary>
        private static bool active;

        // Set around the re-fired InventoryChangedHandler so our own postfix ignores it.
        private static bool refreshing;

        internal static void Init()
        {
            try
            {
                // Asks MonoMod to order this hook after every other hook on the method.
                using (new DetourContext { After = { "*" } })
                {
                    On.RoR2.Inventory.UpdateEffectiveItemStacks += OnUpdateEffectiveItemStacks;
                }
            }
            catch (Exception e)
            {
                Log.Error($"ItemGate: could not hook Inventory.UpdateEffectiveItemStacks; " +
                          $"the gate is off, converted items keep their effective counts on Phainon: {e}");
                // Without the counting hook nothing else is registered, so no inventory is ever
                // gated.
                return;
            }
            active = true;

            using (new DetourContext { After = { "*" } })
            {
                On.RoR2.CharacterBody.OnInventoryChanged += OnBodyInventoryChanged;
            }
            On.RoR2.Inventory.OnDestroy += OnInventoryDestroy;
            // The gated indexes need the loaded item catalog, so they are built on load and not
            // here.
            RoR2Application.onLoad += BuildGatedIndexes;

            Log.Info("ItemGate: registered (Inventory.UpdateEffectiveItemStacks gate, " +
                     "CharacterBody.OnInventoryChanged prefix).");
        }

        // The real count on Phainon: the parked own count for a gated item, the effective count otherwise.
        internal static int OwnCount(Inventory inv, ItemIndex index)
        {
            // A reference check, so a destroyed but non-null inventory still reaches the lookup.
            if ((object)inv == null) return 0;
            if (!TryGetState(inv, index, out State state))
                return inv.GetItemCountEffective(index);
            return state.own[(int)index];
        }

        // The parked count of an index plus its quality variants. Only summed for gated items.
        internal static int FoldedCount(Inventory inv, ItemIndex index)
        {
            if ((object)inv == null) return 0;
            if (!TryGetState(inv, index, out State state))
                return inv.GetItemCountEffective(index);
            int[] own = state.own;
            // Example: a base parked count of 2 with variants holding 1 and 3 gives 6. Variants
            // are gated as well, so their counts sit in own and not in effectiveItemStacks.
            int total = own[(int)index];
            ItemIndex[] variants = variantsOf[(int)index];
            if (variants != null)
                foreach (ItemIndex v in variants)
                    total += own[(int)v];
            return total;
        }

        internal static bool IsGated(Inventory inv)
        {
            Dictionary<Inventory, State> map = gated;
            return active && (object)inv != null && map.ContainsKey(inv);
        }

        // The stat folds' def reads.
        public static int StatItemCountByDef(Inventory inv, ItemDef def)
            => FoldedCount(inv, (object)def != null ? def.itemIndex : ItemIndex.None);

        // The stat folds' index reads.
        public static int StatItemCountByIndex(Inventory inv, ItemIndex index)
            => FoldedCount(inv, index);

        internal static bool IsGatedIndex(ItemIndex index)
        {
            bool[] flags = gatedFlags;
            // The uint cast turns ItemIndex.None and any negative index into a huge value, so one
            // comparison rejects those as well as indexes past the array.
            return (uint)(int)index < (uint)flags.Length && flags[(int)index];
        }

        // Snapshot list, for the run summary.
        internal static IReadOnlyList<ItemIndex> GatedIndexes => gatedList;

        internal static IReadOnlyList<ItemIndex> GatedIndexesOfTier(ItemTier tier)
        {
            ItemIndex[][] byTier = gatedByTier;
            if (((uint)(int)tier) >= (uint)byTier.Length) return NoIndexes;
            // A tier with no gated items has a null slot, and a tier past the array gets the
            // shared empty array.
            return byTier[(int)tier] ?? NoIndexes;
        }

        private static bool TryGetState(Inventory inv, ItemIndex index, out State state)
        {
            state = null;
            bool[] flags = gatedFlags;
            Dictionary<Inventory, State> map = gated;
            // Every condition must hold: the gate is active, the index is gated, the inventory is
            // in the map, and the index fits its State. The map is read into a local once, so one
            // snapshot serves the whole check.
            return active
                && (uint)(int)index < (uint)flags.Length
                && flags[(int)index]
                && map.Count > 0
                && map.TryGetValue(inv, out state)
                && (int)index < state.own.Length;
        }

        // Parks a gated item's own count (without its variants) and zeroes its effective stack.
        private static void OnUpdateEffectiveItemStacks(On.RoR2.Inventory.orig_UpdateEffectiveItemStacks orig,
            Inventory self, ItemIndex itemIndex)
        {
            // The original computes the vanilla effective stack first; the gate rewrites it only
            // afterwards.
            orig(self, itemIndex);

            bool[] flags = gatedFlags;
            Dictionary<Inventory, State> map = gated;
            if (((uint)(int)itemIndex) >= (uint)flags.Length || !flags[(int)itemIndex]
                || map.Count == 0 || !map.TryGetValue(self, out State state)
                || (int)itemIndex >= state.own.Length) return;
            // Each variant's effective and parked counts are subtracted from the base item's
            // value. Example: an effective count of 5 with one variant at effective 0 and parked 2
            // parks 3. A negative result is clamped to 0.
            int folded = self.effectiveItemStacks.GetStackValue(itemIndex);
            ItemIndex[] variants = variantsOf[(int)itemIndex];
            if (variants != null)
                foreach (ItemIndex v in variants)
                    folded -= self.effectiveItemStacks.GetStackValue(v) + state.own[(int)v];
            state.own[(int)itemIndex] = Math.Max(0, folded);
            // Zeroing after the original has run is what makes vanilla count functions see the
            // item as uncollected.
            self.effectiveItemStacks.SetStackValue(itemIndex, 0);
        }

        private static void OnBodyInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            Inventory inv = self.inventory;
            // Passes straight through during our own re-fire, before any item is gated, and for a
            // destroyed or missing inventory.
            if (refreshing || gatedList.Length == 0 || !inv)
            {
                orig(self);
                return;
            }

            bool phainon = PhainonContent.IsPhainonBody(self);
            bool wasGated = gated.TryGetValue(inv, out State prior);
            // A toggle happens when being a Phainon body disagrees with whether the inventory is
            // gated, for example a Phainon body whose inventory isn't gated yet.
            bool toggled = phainon != wasGated;

            if (toggled)
            {
                // The gate changes before orig, so the body's recalculation already sees the
                // updated effective stacks.
                if (phainon) TurnOn(inv);
                else TurnOff(inv, prior);
                Log.Debug($"ItemGate: gate {(phainon ? "on" : "off")} for {(self.master ? self.master.name : inv.name)}'s inventory ({self.name}).");
            }
            else if (wasGated)
            {
                // Drop parked counts that no raw stack backs any more.
                Reconcile(inv, prior);
            }

            orig(self);

            if (toggled)
            {
                // Re-fire the inventory's changed handler so listeners re-derive from the
                // just-updated effectiveItemStacks; the refreshing flag keeps that re-fire from
                // re-entering this hook.
                refreshing = true;
                // The finally clears the flag even if a listener throws; otherwise every later
                // inventory change would skip the gate.
                try
                {
                    inv.InventoryChangedHandler(_ => { });
                }
                finally
                {
                    refreshing = false;
                }
            }
        }

        private static void OnInventoryDestroy(On.RoR2.Inventory.orig_OnDestroy orig, Inventory self)
        {
            // Removal copies the map and swaps the copy in, like every other edit to gated.
            if (gated.ContainsKey(self))
            {
                Dictionary<Inventory, State> map = new Dictionary<Inventory, State>(gated, Comparer);
                map.Remove(self);
                gated = map;
            }
            orig(self);
        }

        private static void TurnOn(Inventory inv)
        {
            Dictionary<Inventory, State> map = new Dictionary<Inventory, State>(gated, Comparer);
            // The new map must be published before UpdateEffectiveItemStacks runs, because the
            // counting hook looks the inventory up in gated to park its counts.
            map[inv] = new State(ItemCatalog.itemCount);
            gated = map;
            // A held gated item gets its effective count zeroed now, before the body recalc.
            foreach (ItemIndex index in gatedList)
                if (HasRawStacks(inv, index) || inv.effectiveItemStacks.GetStackValue(index) != 0)
                    inv.UpdateEffectiveItemStacks(index);
        }

        private static void TurnOff(Inventory inv, State state)
        {
            Dictionary<Inventory, State> map = new Dictionary<Inventory, State>(gated, Comparer);
            // With the inventory removed first, the counting hook no longer finds it, so the
            // recompute restores the vanilla effective counts.
            map.Remove(inv);
            gated = map;

            // Recompute held gated items with the park off so their effective count returns
            // before the caller's recalc.
            foreach (ItemIndex index in gatedList)
                if (((int)index < state.own.Length && state.own[(int)index] != 0) || HasRawStacks(inv, index))
                    inv.UpdateEffectiveItemStacks(index);

            // Cleared only after the loop, because the loop reads own to choose which items to
            // recompute.
            System.Array.Clear(state.own, 0, state.own.Length);
        }

        // Re-zero any parked count that is not actually held; runs only on a body's
        // inventory-changed event.
        private static void Reconcile(Inventory inv, State state)
        {
            int[] own = state.own;
            foreach (ItemIndex index in gatedList)
            {
                if ((int)index >= own.Length || own[(int)index] == 0) continue;
                // Example: an item parked at 2 whose permanent, channeled, temporary and rental
                // stacks are all 0 is reset to 0.
                if (!HasRawStacks(inv, index))
                    own[(int)index] = 0;
            }
        }

        private static bool HasRawStacks(Inventory inv, ItemIndex index)
        {
            // Raw sources: effectiveItemStacks reads 0 for a gated item.
            return inv.permanentItemStacks.GetStackValue(index) != 0
                || inv.channeledItemStacks.GetStackValue(index) != 0
                || inv.tempItemsStorage.GetItemStacks(index) != 0
                || inv.rentalItemStacks.GetStackValue(index) != 0;
        }

        // Built once the catalog is loaded: the converted items and their quality variants.
        private static void BuildGatedIndexes()
        {
            try
            {
                // Without the resolved converted list, every snapshot stays empty and
                // OnBodyInventoryChanged passes straight through.
                if (!ProcItemTable.resolved)
                {
                    Log.Warning("ItemGate: the converted list is not resolved at load; nothing is gated this session.");
                    return;
                }
                int itemCount = ItemCatalog.itemCount;
                ItemIndex[] converted = ProcItemTable.ConvertedItems
                    .Where(i => (uint)(int)i < (uint)itemCount).ToArray();
                var lookup = VariantLookup(converted, out string source);

                bool[] flags = new bool[itemCount];
                ItemIndex[][] variants = new ItemIndex[itemCount][];
                var list = new List<ItemIndex>();
                int variantCount = 0;
                foreach (ItemIndex index in converted)
                {
                    // The flags double as a seen set, so duplicates and variants that are also
                    // converted items are listed once. variantCount counts only the variants added
                    // here.
                    if (!flags[(int)index])
                    {
                        flags[(int)index] = true;
                        list.Add(index);
                    }
                    ItemIndex[] variant = lookup != null ? lookup(index) : null;
                    if (variant == null || variant.Length == 0) continue;
                    variants[(int)index] = variant;
                    foreach (ItemIndex v in variant)
                    {
                        if (flags[(int)v]) continue;
                        flags[(int)v] = true;
                        list.Add(v);
                        variantCount++;
                    }
                }

                // The flags are published last, so any index they mark already has its variants
                // and its list entry in place.
                variantsOf = variants;
                gatedByTier = BuildByTier(list);
                gatedList = list.ToArray();
                gatedFlags = flags;
                Log.Info($"ItemGate: {converted.Length} converted items gated on Phainon's " +
                         $"inventory, plus {variantCount} ItemQualities variants ({source}).");
            }
            catch (Exception e)
            {
                // On failure the flags, list and tier table are emptied, so no index is gated.
                gatedFlags = new bool[0];
                gatedList = new ItemIndex[0];
                gatedByTier = new ItemIndex[0][];
                Log.Error($"ItemGate: could not build the gated items; nothing is gated this session: {e}");
            }
        }

        private static ItemIndex[][] BuildByTier(List<ItemIndex> list)
        {
            var listsByTier = new Dictionary<int, List<ItemIndex>>();
            int maxTier = -1;
            foreach (ItemIndex index in list)
            {
                ItemDef def = ItemCatalog.GetItemDef(index);
                if ((object)def == null) continue;
                int tier = (int)def.tier;
                // Items with a negative tier get no bucket.
                if (tier < 0) continue;
                if (!listsByTier.TryGetValue(tier, out List<ItemIndex> bucket))
                    listsByTier[tier] = bucket = new List<ItemIndex>();
                bucket.Add(index);
                maxTier = Math.Max(maxTier, tier);
            }
            // Sized to the highest tier seen. Tiers with no items stay null, and an empty list
            // yields a zero-length table.
            ItemIndex[][] byTier = new ItemIndex[maxTier + 1][];
            foreach (KeyValuePair<int, List<ItemIndex>> kv in listsByTier)
                byTier[kv.Key] = kv.Value.ToArray();
            return byTier;
        }

        // Variants come from ItemQualities' QualityCatalog group API through reflection; without
        // it, the variant names are looked up in the item catalog instead.
        private static Func<ItemIndex, ItemIndex[]> VariantLookup(ItemIndex[] converted, out string source)
        {
            // The assembly is found by name among those already loaded, so nothing is loaded here.
            Assembly quality = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == QualityAssembly);
            if (quality == null)
            {
                // A null lookup leaves every converted item without variants.
                source = "ItemQualities not installed";
                return null;
            }
            try
            {
                var map = new Dictionary<ItemIndex, ItemIndex[]>();
                Type catalogType = quality.GetType(QualityCatalogType, false);
                MethodInfo findGroupIndex = catalogType?.GetMethod(
                    "FindItemQualityGroupIndex", new[] { typeof(ItemIndex) });
                MethodInfo findGroup = findGroupIndex != null
                    ? catalogType.GetMethod("GetItemQualityGroup", new[] { findGroupIndex.ReturnType })
                    : null;
                Type groupType = findGroup != null ? findGroup.ReturnType : null;
                FieldInfo baseIndex = groupType?.GetField("BaseItemIndex");
                PropertyInfo[] tierIndex = groupType == null ? Array.Empty<PropertyInfo>() :
                    QualityTiers.Select(t => groupType.GetProperty(t + "ItemIndex")).ToArray();
                // Both methods, the base field and all four tier properties must resolve; any gap
                // falls through to the name fallback.
                if (findGroupIndex == null || findGroup == null || baseIndex == null
                    || tierIndex.Length != QualityTiers.Length
                    || tierIndex.Any(p => p == null))
                {
                    source = $"QualityCatalog API not found (FindItemQualityGroupIndex " +
                             $"{findGroupIndex != null}, GetItemQualityGroup {findGroup != null}, " +
                             $"BaseItemIndex {baseIndex != null}), variant name fallback";
                }
                else
                {
                    foreach (ItemIndex index in converted)
                    {
                        object groupIndex = findGroupIndex.Invoke(null, new object[] { index });
                        // A negative group index means the item has no quality group.
                        if (Convert.ToInt32(groupIndex) < 0) continue;
                        object group = findGroup.Invoke(null, new[] { groupIndex });
                        // Only a group whose base is this item is kept, so a converted item that
                        // is itself a quality variant gets no variants of its own. ItemIndex.None
                        // entries are filtered out.
                        if (group == null || (ItemIndex)baseIndex.GetValue(group) != index) continue;
                        map[index] = tierIndex
                            .Select(p => (ItemIndex)p.GetValue(group))
                            .Where(i => i != ItemIndex.None).ToArray();
                    }
                    source = $"QualityCatalog, {map.Count} groups";
                    return item => map.TryGetValue(item, out ItemIndex[] v) ? v : null;
                }
            }
            catch (Exception e)
            {
                // Any reflection failure, including one partway through the loop, also falls back
                // to name lookup.
                source = $"QualityCatalog lookup failed ({e.GetType().Name}: {e.Message}), variant name fallback";
            }
            return NameFallback;
        }

        private static ItemIndex[] NameFallback(ItemIndex item)
        {
            ItemDef def = ItemCatalog.GetItemDef(item);
            if (!def) return null;
            // Example: an item named X looks up XUncommon, XRare, XEpic and XLegendary, and names
            // the catalog lacks are dropped.
            return QualityTiers
                .Select(t => ItemCatalog.FindItemIndex(def.name + t))
                .Where(i => i != ItemIndex.None).ToArray();
        }
    }
}
