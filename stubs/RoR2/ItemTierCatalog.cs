// Stand-in for RoR2 (absent here): the catalog of item tier definitions, one per ItemTier.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class ItemTierCatalog
    {
        private static readonly Dictionary<ItemTier, ItemTierDef> defs = new Dictionary<ItemTier, ItemTierDef>();

        static ItemTierCatalog()
        {
            Add(ItemTier.Tier1, ColorCatalog.ColorIndex.Tier1Item, ColorCatalog.ColorIndex.Tier1ItemDark);
            Add(ItemTier.Tier2, ColorCatalog.ColorIndex.Tier2Item, ColorCatalog.ColorIndex.Tier2ItemDark);
            Add(ItemTier.Tier3, ColorCatalog.ColorIndex.Tier3Item, ColorCatalog.ColorIndex.Tier3ItemDark);
            Add(ItemTier.Lunar, ColorCatalog.ColorIndex.LunarItem, ColorCatalog.ColorIndex.LunarItemDark);
            Add(ItemTier.Boss, ColorCatalog.ColorIndex.BossItem, ColorCatalog.ColorIndex.BossItemDark);
            Add(ItemTier.VoidTier1, ColorCatalog.ColorIndex.VoidItem, ColorCatalog.ColorIndex.VoidItemDark);
            Add(ItemTier.VoidTier2, ColorCatalog.ColorIndex.VoidItem, ColorCatalog.ColorIndex.VoidItemDark);
            Add(ItemTier.VoidTier3, ColorCatalog.ColorIndex.VoidItem, ColorCatalog.ColorIndex.VoidItemDark);
            Add(ItemTier.VoidBoss, ColorCatalog.ColorIndex.VoidItem, ColorCatalog.ColorIndex.VoidItemDark);
        }

        private static void Add(ItemTier tier, ColorCatalog.ColorIndex color, ColorCatalog.ColorIndex dark)
        {
            var def = ScriptableObject.CreateInstance<ItemTierDef>();
            def.name = tier + "Def";
            def.tier = tier;
            def.colorIndex = color;
            def.darkColorIndex = dark;
            defs[tier] = def;
        }

        public static ItemTierDef GetItemTierDef(ItemTier itemTier) => defs.TryGetValue(itemTier, out var def) ? def : null;
        public static IEnumerable<ItemTierDef> allItemTierDefs => defs.Values;
    }
}
