// Stand-in for RoR2 (absent here): the catalog of pickups, one per item and equipment.
using System.Collections.Generic;

namespace RoR2
{
    public static partial class PickupCatalog
    {
        private static readonly List<PickupDef> defs = new List<PickupDef>();
        private static readonly Dictionary<ItemIndex, PickupIndex> byItem = new Dictionary<ItemIndex, PickupIndex>();
        private static readonly Dictionary<EquipmentIndex, PickupIndex> byEquipment = new Dictionary<EquipmentIndex, PickupIndex>();

        public static int pickupCount { get { Ensure(); return defs.Count; } }
        public static PickupDef GetPickupDef(PickupIndex pickupIndex) { Ensure(); return pickupIndex.value >= 0 && pickupIndex.value < defs.Count ? defs[pickupIndex.value] : null; }
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) { Ensure(); return byItem.TryGetValue(itemIndex, out var p) ? p : PickupIndex.none; }
        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) { Ensure(); return byEquipment.TryGetValue(equipmentIndex, out var p) ? p : PickupIndex.none; }
        public static PickupIndex FindPickupIndex(string pickupName) { Ensure(); foreach (var d in defs) if (d.internalName == pickupName) return d.pickupIndex; return PickupIndex.none; }

        private static void Ensure() { if (defs.Count == 0) StandInRebuild(); }

        /// <summary>
        /// Only items and equipment get pickups here, unlike RoR2, whose catalog also holds pickups
        /// for artifacts and misc pickups such as lunar coins, so these indexes need not match the
        /// game's.
        /// </summary>
        internal static void StandInRebuild()
        {
            defs.Clear(); byItem.Clear(); byEquipment.Clear();
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var item = ItemCatalog.GetItemDef((ItemIndex)i);
                var tierDef = ItemTierCatalog.GetItemTierDef(item.tier);
                var def = new PickupDef
                {
                    pickupIndex = new PickupIndex(defs.Count), internalName = "ItemIndex." + item.name, nameToken = item.nameToken,
                    itemIndex = item.itemIndex, itemTier = item.tier, iconSprite = item.pickupIconSprite, displayPrefab = item.pickupModelPrefab,
                    isLunar = item.tier == ItemTier.Lunar, isBoss = item.tier == ItemTier.Boss,
                    baseColor = tierDef ? (UnityEngine.Color)ColorCatalog.GetColor(tierDef.colorIndex) : UnityEngine.Color.white,
                    darkColor = tierDef ? (UnityEngine.Color)ColorCatalog.GetColor(tierDef.darkColorIndex) : UnityEngine.Color.gray,
                };
                byItem[item.itemIndex] = def.pickupIndex;
                defs.Add(def);
            }
            for (int i = 0; i < EquipmentCatalog.equipmentCount; i++)
            {
                var eq = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                var def = new PickupDef
                {
                    pickupIndex = new PickupIndex(defs.Count), internalName = "EquipmentIndex." + eq.name, nameToken = eq.nameToken,
                    equipmentIndex = eq.equipmentIndex, iconSprite = eq.pickupIconSprite, isLunar = eq.isLunar, isBoss = eq.isBoss,
                    baseColor = ColorCatalog.GetColor(ColorCatalog.ColorIndex.Equipment),
                };
                byEquipment[eq.equipmentIndex] = def.pickupIndex;
                defs.Add(def);
            }
        }
    }
}
