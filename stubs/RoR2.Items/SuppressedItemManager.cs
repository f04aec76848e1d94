// Stand-in for RoR2 (absent here): SuppressedItemManager, which swaps suppressed items (Eulogy/Mithrix's item theft) for their replacements.
using System.Collections.Generic;

namespace RoR2.Items
{
    public static partial class SuppressedItemManager
    {
        public static readonly Dictionary<ItemIndex, ItemIndex> suppressedToTransformed = new Dictionary<ItemIndex, ItemIndex>();

        public static void OnInventoryChangedGlobal(Inventory inventory)
        {
            foreach (KeyValuePair<ItemIndex, ItemIndex> pair in suppressedToTransformed)
            {
                int count = inventory.GetItemCountPermanent(pair.Key);
                if (count <= 0) continue;
                inventory.RemoveItemPermanent(pair.Key, count);
                inventory.GiveItemPermanent(pair.Value, count);
            }
        }
    }
}
