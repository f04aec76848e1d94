using System;
using System.Collections.Generic;
using System.Linq;
using PhainonMod.Content;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;

namespace PhainonMod.Core
{
    /// <summary>
    /// The item-to-damage rules. The converted items are the built-in list (vanilla and the
    /// supported item mods) plus Extra Converted Items, less Never Converted Items, resolved once
    /// when the game has loaded. Each stack of a converted item adds its tier's rate: stacks of one
    /// tier add together (1 + rate x stacks), the tiers multiply each other, and 57 Leaf Clover
    /// raises that product to a power. The rates scale with Eidolon (Config.ProcConversionScale).
    /// </summary>
    internal static class ProcItemTable
    {
        internal const int White = 0, Green = 1, Red = 2, Boss = 3, Cursed = 4, Cooked = 5, God = 6;
        internal const int TierCount = 7;

        internal static readonly string[] TierLabels = { "White", "Green", "Red", "Boss", "Cursed", "Cooked", "God" };

        /// <summary>
        /// The ItemTier whose colour each row shows. Cursed, Cooked and God start on stand-in
        /// tiers and take their own tier when Resolve finds its ItemTierDef.
        /// </summary>
        internal static readonly ItemTier[] TierColours =
        {
            ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3, ItemTier.Boss, ItemTier.Lunar, ItemTier.Tier1, ItemTier.Boss
        };

        /// <summary>The God tier of Siv's Content Pack; null when that mod is absent.</summary>
        internal static ItemTierDef GodTierDef { get; private set; }

        /// <summary>Set once the converted list is built; false before the game's load or after a failed one.</summary>
        internal static bool resolved;

        private static ItemIndex[] converted = Array.Empty<ItemIndex>();
        // The tier slot of each converted item, in step with converted.
        private static int[] convertedSlots = Array.Empty<int>();
        // Indexed by ItemIndex.
        private static bool[] convertedFlags = Array.Empty<bool>();
        // Reused by DamageMultiplier, which runs on every stat recalculation (main thread).
        private static readonly int[] scratch = new int[TierCount];

        // The modded list's earlier defaults, for telling a user's edit from an old default.
        private const string FirstModdedNames = "Malice, StrangeCan, Needles, Insecticide, CoffeeBag, StickyOverloader, BlastKnuckles, MoltenCoin, DebuffMissiles, DetritiveTrematode, ErraticGadget, BaneFlask, SnakeEyes, EliteDamageBonus, GalvanicCore, LightningOnKill, MaxHpOnKill, ShieldGate, HitList, StirringSoul, DroidHead, FieldAccelerator, ArmedBackpack";
        private const string EnemiesReturnsNames = "ER_ColossalKnurl, ER_SpawnPillarOnChampionKill, ER_AdrenalineCore";
        private const string RuinaNames = "RuinaArbitersTrophy, RuinaBlackTea";
        // The last name of the modded list before the later item mods were added to it.
        private const string LastOfOlderModdedList = "CGMOptionSeed";

        internal static IEnumerable<ItemIndex> ConvertedItems => converted;

        // The built-in lists are the entries' defaults: not editable, only added to and taken from.
        private static string BuiltInItemNames => Config.procItemNames?.DefaultValue as string ?? "";
        private static string BuiltInModdedItemNames => Config.procModdedItemNames?.DefaultValue as string ?? "";

        internal static void Init()
        {
            // Runs before ItemGate's own onLoad handler (ItemGate.Init comes later), which reads
            // the resolved list.
            RoR2Application.onLoad += Resolve;
        }

        internal static bool IsConverted(ItemIndex index)
        {
            return resolved && (uint)(int)index < (uint)convertedFlags.Length && convertedFlags[(int)index];
        }

        /// <summary>The proc-item damage multiplier of an inventory, Clover included.</summary>
        internal static float DamageMultiplier(Inventory inventory)
        {
            if (!resolved || !inventory)
            {
                return 1f;
            }
            Tally(inventory, scratch, null);
            float product = 1f;
            for (int tier = 0; tier < TierCount; tier++)
            {
                if (scratch[tier] > 0)
                {
                    product *= Factor(scratch[tier], TierRate(tier, inventory));
                }
            }
            return product * CloverFactor(product, CloverPower(inventory));
        }

        /// <summary>Fills the per-tier stack totals and, per tier, the converted items held with their counts.</summary>
        internal static void Breakdown(Inventory inventory, int[] stacks, List<KeyValuePair<ItemIndex, int>>[] held)
        {
            Tally(inventory, stacks, held);
        }

        // The gated count: on Phainon a converted item's effective count is 0, the parked count
        // (with its ItemQualities variants) is the one that converts.
        private static void Tally(Inventory inventory, int[] stacks, List<KeyValuePair<ItemIndex, int>>[] held)
        {
            Array.Clear(stacks, 0, stacks.Length);
            if (held != null)
            {
                foreach (List<KeyValuePair<ItemIndex, int>> list in held)
                {
                    list.Clear();
                }
            }
            if (!resolved || !inventory)
            {
                return;
            }
            for (int i = 0; i < converted.Length; i++)
            {
                int count = ItemGate.FoldedCount(inventory, converted[i]);
                if (count <= 0)
                {
                    continue;
                }
                int slot = convertedSlots[i];
                stacks[slot] += count;
                held?[slot].Add(new KeyValuePair<ItemIndex, int>(converted[i], count));
            }
        }

        /// <summary>One stack's damage bonus in a tier, scaled by the inventory's Eidolon.</summary>
        internal static float TierRate(int tier, Inventory inventory)
        {
            int eidolon = inventory && PhainonItems.Eidolon ? inventory.GetItemCountPermanent(PhainonItems.Eidolon) : 0;
            return BaseRate(tier) * Config.ProcConversionScale(eidolon);
        }

        private static float BaseRate(int tier)
        {
            switch (tier)
            {
                case White: return Config.procConversionWhite.Value;
                case Green: return Config.procConversionGreen.Value;
                case Red: return Config.procConversionRed.Value;
                case Boss: return Config.procConversionBoss.Value;
                case Cursed: return Config.procConversionCursed.Value;
                case Cooked: return Config.procConversionCooked.Value;
                case God: return Config.procConversionGod.Value;
                default: return 0f;
            }
        }

        /// <summary>A tier's multiplier: stacks add together, 3 stacks at 15% give x1.45. Never below 0.</summary>
        internal static float Factor(int stacks, float rate)
        {
            return Mathf.Max(0f, 1f + rate * stacks);
        }

        /// <summary>
        /// The power the proc-item product is raised to: 1 without Clover, 1 + Clover for the first
        /// stack and + Clover Per Extra Stack for each stack after it.
        /// </summary>
        internal static float CloverPower(Inventory inventory)
        {
            int clover = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.Clover) : 0;
            if (clover <= 0)
            {
                return 1f;
            }
            return 1f + Mathf.Max(0f, Config.cloverExponent.Value) + Mathf.Max(0f, Config.cloverExponentPerStack.Value) * (clover - 1);
        }

        /// <summary>
        /// What Clover multiplies on top of the product: product^power / product, so x4 at power
        /// 1.15 gives x1.23 (x4.92 in all). 1 when there is nothing above x1 to raise.
        /// </summary>
        internal static float CloverFactor(float itemProduct, float power)
        {
            return itemProduct > 1f ? Mathf.Pow(itemProduct, power - 1f) : 1f;
        }

        /// <summary>Comma (or semicolon) separated names, trimmed, empty ones dropped.</summary>
        internal static IEnumerable<string> SplitNames(string names)
        {
            return (names ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim()).Where(n => n.Length > 0);
        }

        /// <summary>Whether two lists name the same items, whatever the order, spacing or repeats.</summary>
        internal static bool SameNames(string a, string b)
        {
            return new HashSet<string>(SplitNames(a), StringComparer.Ordinal).SetEquals(SplitNames(b));
        }

        /// <summary>Every value the Modded Items entry has had as its default, the current one last.</summary>
        internal static IEnumerable<string> ModdedItemNamesKnownDefaults
        {
            get
            {
                string withRuina = FirstModdedNames + ", " + EnemiesReturnsNames + ", " + RuinaNames;
                yield return FirstModdedNames;
                yield return FirstModdedNames + ", " + EnemiesReturnsNames;
                yield return withRuina;
                yield return withRuina.Replace("Needles, ", "");
                string current = BuiltInModdedItemNames;
                List<string> names = SplitNames(current).ToList();
                int last = names.IndexOf(LastOfOlderModdedList);
                if (last >= 0)
                {
                    yield return string.Join(", ", names.Take(last + 1));
                }
                yield return current;
            }
        }

        // Standard tiers by their enum; void tiers sit with the tier they corrupt (a void white
        // corrupts whites, and so on).
        private static int StandardSlot(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.Tier1: case ItemTier.VoidTier1: return White;
                case ItemTier.Tier2: case ItemTier.VoidTier2: return Green;
                case ItemTier.Tier3: case ItemTier.VoidTier3: return Red;
                case ItemTier.Boss: case ItemTier.VoidBoss: return Boss;
                default: return -1;
            }
        }

        // Cursed (Hallowed Cauldron), Cooked (FoodTier) and God (Siv's Content Pack) are found by
        // their ItemTierDef's name.
        private static int NamedSlot(string tierName)
        {
            tierName = tierName ?? "";
            if (tierName.IndexOf("Food", StringComparison.OrdinalIgnoreCase) >= 0
                || tierName.IndexOf("Cook", StringComparison.OrdinalIgnoreCase) >= 0) return Cooked;
            if (tierName.IndexOf("Curse", StringComparison.OrdinalIgnoreCase) >= 0) return Cursed;
            if (tierName.IndexOf("God", StringComparison.OrdinalIgnoreCase) >= 0) return God;
            return -1;
        }

        private static Dictionary<ItemTier, int> FindNamedTiers(List<string> found)
        {
            var slots = new Dictionary<ItemTier, int>();
            GodTierDef = null;
            foreach (ItemTierDef def in ItemTierCatalog.allItemTierDefs)
            {
                if (!def || StandardSlot(def.tier) >= 0) continue;
                int slot = NamedSlot(def.name);
                if (slot < 0 || slots.ContainsKey(def.tier)) continue;
                slots[def.tier] = slot;
                TierColours[slot] = def.tier;
                if (slot == God) GodTierDef = def;
                found.Add(TierLabels[slot] + " = " + def.name);
            }
            return slots;
        }

        private static void Resolve()
        {
            try
            {
                var tierNotes = new List<string>();
                Dictionary<ItemTier, int> namedTiers = FindNamedTiers(tierNotes);
                var never = new HashSet<string>(SplitNames(Config.neverConvertedItems.Value), StringComparer.Ordinal);
                int itemCount = ItemCatalog.itemCount;
                var flags = new bool[itemCount];
                var list = new List<ItemIndex>();
                var slots = new List<int>();
                int builtInNames = 0, builtInAbsent = 0, neverApplied = 0;
                var offTier = new List<string>();
                var unknown = new List<string>();

                void Add(string name, bool builtIn)
                {
                    if (never.Contains(name))
                    {
                        neverApplied++;
                        return;
                    }
                    ItemIndex index = ItemCatalog.FindItemIndex(name);
                    ItemDef def = index != ItemIndex.None ? ItemCatalog.GetItemDef(index) : null;
                    if (!def || (uint)(int)index >= (uint)itemCount)
                    {
                        // A built-in name of a mod that is not installed is expected; only the
                        // user's own names are reported.
                        if (builtIn) builtInAbsent++;
                        else unknown.Add(name);
                        return;
                    }
                    int slot = StandardSlot(def.tier);
                    if (slot < 0 && !namedTiers.TryGetValue(def.tier, out slot)) slot = -1;
                    if (slot < 0)
                    {
                        offTier.Add($"{name} ({def.tier})");
                        return;
                    }
                    if (flags[(int)index]) return;
                    flags[(int)index] = true;
                    list.Add(index);
                    slots.Add(slot);
                }

                foreach (string name in SplitNames(BuiltInItemNames).Concat(SplitNames(BuiltInModdedItemNames)).Distinct(StringComparer.Ordinal))
                {
                    builtInNames++;
                    Add(name, true);
                }
                foreach (string name in SplitNames(Config.extraConvertedItems.Value))
                {
                    Add(name, false);
                }
                foreach (string name in never)
                {
                    if (ItemCatalog.FindItemIndex(name) == ItemIndex.None) unknown.Add(name);
                }

                converted = list.ToArray();
                convertedSlots = slots.ToArray();
                convertedFlags = flags;
                resolved = true;

                var perTier = new int[TierCount];
                foreach (int slot in convertedSlots) perTier[slot]++;
                string tiers = string.Join(", ", Enumerable.Range(0, TierCount).Where(t => perTier[t] > 0)
                    .Select(t => $"{TierLabels[t]} {perTier[t]}"));
                Log.Info($"ProcItemTable: {converted.Length} items converted ({(tiers.Length > 0 ? tiers : "none")}); "
                    + $"built-in list {builtInNames - builtInAbsent} of {builtInNames} present, {neverApplied} names left out by Never Converted Items"
                    + (offTier.Count > 0 ? $"; skipped, non-standard tier: {string.Join(", ", offTier)}" : "")
                    + (unknown.Count > 0 ? $"; unknown names skipped: {string.Join(", ", unknown)}" : "")
                    + $"; tiers found by name: {(tierNotes.Count > 0 ? string.Join(", ", tierNotes) : "none")}.");
            }
            catch (Exception e)
            {
                resolved = false;
                Log.Error($"ProcItemTable: could not build the converted items; no item converts this session: {e}");
            }
        }
    }
}
