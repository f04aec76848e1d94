// Stand-in for RoR2 (absent here): ContagiousItemManager, which turns items into their void (corrupting) counterparts in an inventory.
using System.Collections.Generic;

namespace RoR2.Items
{
    public static partial class ContagiousItemManager
    {
        public static readonly Dictionary<ItemIndex, ItemIndex> originalToTransformed = new Dictionary<ItemIndex, ItemIndex>();
        private static readonly List<(Inventory inventory, ItemIndex original, ItemIndex transformed)> pending = new List<(Inventory, ItemIndex, ItemIndex)>();

        public static void OnInventoryChangedGlobal(Inventory inventory)
        {
            foreach (KeyValuePair<ItemIndex, ItemIndex> pair in originalToTransformed)
                if (inventory.GetItemCountPermanent(pair.Value) > 0 && inventory.GetItemCountPermanent(pair.Key) > 0) TryQueueReplacement(inventory, pair.Key, pair.Value);
            StepInventoryInfection();
        }

        private static void TryQueueReplacement(Inventory inventory, ItemIndex originalItemIndex, ItemIndex transformedItemIndex)
        {
            if (!pending.Contains((inventory, originalItemIndex, transformedItemIndex))) pending.Add((inventory, originalItemIndex, transformedItemIndex));
        }

        private static void StepInventoryInfection()
        {
            var work = new List<(Inventory inventory, ItemIndex original, ItemIndex transformed)>(pending);
            pending.Clear();
            foreach (var (inventory, original, transformed) in work)
            {
                if (!inventory) continue;
                int count = inventory.GetItemCountPermanent(original);
                if (count <= 0) continue;
                inventory.RemoveItemPermanent(original, count);
                inventory.GiveItemPermanent(transformed, count);
            }
        }
    }
}
