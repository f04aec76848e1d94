using PhainonMod.Content;
using RoR2;

namespace PhainonMod.Core
{
    // "The form still uses your build; nobody else does." Every reader of an
    // inventory is filtered here: while the attacker of a damage report is
    // Phainon and the inventory read is his own, those readers see the item
    // at zero.
    public static class ProcFilter
    {
        public static int GetItemCountFiltered(Inventory inv, ItemDef def, DamageReport report)
        {
            // A null inventory reads as 0.
            if (inv is null)
            {
                return 0;
            }
            // Suppression applies only to reads where Phainon is the attacker; other inventories
            // in the same report read normally.
            if (report != null && PhainonContent.IsPhainonBody(report.attackerBody) && IsSuppressible(def))
            {
                var attacker = report.attackerMaster;
                // Compared by reference: only the attacker master's own inventory is zeroed.
                if (attacker && attacker.inventory == inv)
                {
                    return 0;
                }
            }
            return inv.GetItemCountEffective(def);
        }

        public static int GetItemCountForBody(Inventory inv, ItemDef def, CharacterBody body)
        {
            if (inv is null)
            {
                return 0;
            }
            // This variant has no report, so any suppressible read for a Phainon body returns 0.
            if (PhainonContent.IsPhainonBody(body) && IsSuppressible(def))
            {
                return 0;
            }
            return inv.GetItemCountEffective(def);
        }

        // The replacement for Inventory.GetItemCount(ItemDef) / GetItemCountEffective(ItemDef) that
        // ModItemHooks writes into other mods' item code. Not overloaded: it is found by name.
        public static int GetItemCountForOwner(Inventory inv, ItemDef def)
        {
            // A null definition has no index and reads as 0 below.
            return GetItemCountForOwnerIndex(inv, (object)def != null ? def.itemIndex : ItemIndex.None);
        }

        // The ItemIndex form of the replacement: a converted item reads 0 when the inventory's
        // owner is Phainon; every other read is the plain effective count.
        public static int GetItemCountForOwnerIndex(Inventory inv, ItemIndex index)
        {
            // A null inventory, or an index outside the catalog, reads as 0.
            if (inv is null || index == ItemIndex.None)
            {
                return 0;
            }
            int count = inv.GetItemCountEffective(index);
            if (count > 0 && ProcItemTable.IsConverted(index) && PhainonContent.IsPhainonMaster(inv.GetComponent<CharacterMaster>()))
            {
                PhainonMod.Hooks.ModItemHooks.NoteSuppressed(index);
                return 0;
            }
            return count;
        }

        // Phainon's own items are never suppressed.
        internal static bool IsSuppressible(ItemDef def)
        {
            // A null definition is never suppressed.
            if (!def || PhainonItems.All.Contains(def))
            {
                return false;
            }
            // These two stock items, and items of the excluded tier, keep
            // working for Phainon.
            return def != DLC4Content.Items.BarrierEnemiesOnKill
                && def != DLC3Content.Items.TransferDebuffOnHit
                && def.tier != (ItemTier)13;
        }
    }
}
