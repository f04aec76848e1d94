// Stand-in for RoR2 (absent here): the catalog of items (the game's stand-in items plus the content packs' ones).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class ItemCatalog
    {
        private static readonly List<ItemDef> defs = new List<ItemDef>();
        private static readonly Dictionary<string, ItemIndex> byName = new Dictionary<string, ItemIndex>();
        public static ResourceAvailability availability;

        static ItemCatalog() { StandInVanillaContent.Touch(); }

        public static int itemCount => defs.Count;
        public static IEnumerable<ItemDef> allItemDefs => defs;
        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < defs.Count ? defs[(int)itemIndex] : null;
        public static ItemIndex FindItemIndex(string itemName) => itemName != null && byName.TryGetValue(itemName, out var i) ? i : ItemIndex.None;
        public static bool IsIndexValid(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < defs.Count;

        internal static ItemDef StandInVanilla(string name, ItemTier tier, bool hidden = false)
        {
            var def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            def.nameToken = "ITEM_" + name.ToUpperInvariant() + "_NAME";
            def.tier = tier;
            def.hidden = hidden;
            Register(def);
            return def;
        }

        internal static void StandInAdd(IEnumerable<ItemDef> itemDefs)
        {
            foreach (var def in itemDefs)
                if (def && !defs.Contains(def)) Register(def);
            PickupCatalog.StandInRebuild();
            availability.MakeAvailable();
        }

        private static void Register(ItemDef def)
        {
            def.itemIndex = (ItemIndex)defs.Count;
            defs.Add(def);
            if (def.name != null) byName[def.name] = def.itemIndex;
        }
    }
}
