// Stand-in for RoR2 (absent here): StatManager, which records run statistics on the server (item stacks given, kills...).
using System.Collections.Generic;

namespace RoR2.Stats
{
    public static partial class StatManager
    {
        public static readonly StatSheet runStatSheet = new StatSheet();

        private static void OnServerItemGiven(Inventory inventory, ItemIndex itemIndex, int quantity)
        {
            ItemDef def = ItemCatalog.GetItemDef(itemIndex);
            if (!def) return;
            string stat = "highestItemsCollected." + def.name;
            ulong count = (ulong)inventory.GetItemCountPermanent(itemIndex);
            if (count > runStatSheet.GetStatValueULong(stat)) runStatSheet.SetStatValue(stat, count);
            runStatSheet.PushStatValue("totalItemsCollected", (ulong)quantity);
        }
    }
}
