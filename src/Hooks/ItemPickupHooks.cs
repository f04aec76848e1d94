using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Coreflame from item pickups: a player Phainon gains coreflame on an item pickup that raises his
    /// permanent item total above his best so far. Hidden or tierless items, quest items, temporary and
    /// rental pickups give none, and neither does any pickup while Khaslana is active.
    /// </summary>
    internal static class ItemPickupHooks
    {
        internal static void Init()
        {
            On.RoR2.GenericPickupController.SendPickupMessage_CharacterMaster_UniquePickup_int += OnSendPickupMessage;
        }

        private static void OnSendPickupMessage(On.RoR2.GenericPickupController.orig_SendPickupMessage_CharacterMaster_UniquePickup_int orig,
                                                CharacterMaster master, UniquePickup pickup, int addedQuantity)
        {
            // Only the server changes Coreflame. Non-Phainon masters and non-player Phainon
            // masters are passed over.
            orig(master, pickup, addedQuantity);
            if (!NetworkServer.active || !master || !master.inventory || !PhainonContent.IsPhainonMaster(master)
                || !PhainonMasterState.IsPlayerMaster(master))
                return;

            var data = PhainonMasterState.EnsureData(master);
            // A non-item pickup yields ItemIndex.None, and GetItemDef then gives null.
            var itemIndex = PickupCatalog.GetPickupDef(pickup.pickupIndex)?.itemIndex ?? ItemIndex.None;
            var item = ItemCatalog.GetItemDef(itemIndex);
            if (!data || !item)
                return; // equipment pickups

            var permanent = PermanentItemTotal(master.inventory);
            var best = data.itemHighWater;
            // The high-water mark rises on every item pickup, even ones that earn nothing. So
            // items gained during Khaslana raise the bar for later pickups.
            data.itemHighWater = Mathf.Max(best, permanent);

            var why = item.hidden || item.tier == ItemTier.NoTier ? "hidden or tierless"
                      : IsQuestItem(item) ? "quest item"
                      : pickup.isTempItem || pickup.isRental ? "temporary or rental"
                      : PhainonContent.IsKhaslanaActive(master) ? "Khaslana"
                      : permanent <= best ? $"no net gain ({permanent} items, best {best})"
                      : null;
            if (why != null)
            {
                Log.Info($"{master.name}: picked up {item.name}, no Coreflame ({why}).");
                return;
            }

            PhainonMasterState.GainCoreflame(master, Config.itemPickupCoreflame.Value);
            Log.Info($"{master.name}: picked up {item.name} ({permanent} items, best {best}): Coreflame "
                     + $"{PhainonMasterState.GetCoreflame(master)}.");
        }

        /// <summary>Permanent item count over non-hidden, non-quest items.</summary>
        internal static int PermanentItemTotal(Inventory inventory)
        {
            var total = 0;
            foreach (var index in inventory.itemAcquisitionOrder)
            {
                var item = ItemCatalog.GetItemDef(index);
                if (item && !item.hidden && !IsQuestItem(item))
                    total += inventory.GetItemCountPermanent(index);
            }
            return total;
        }

        /// <summary>Artifact keys and the DLC3 power parts: mission objectives rather than loot.</summary>
        private static bool IsQuestItem(ItemDef item) =>
            item == RoR2Content.Items.ArtifactKey
            || item == DLC3Content.Items.PowerCube
            || item == DLC3Content.Items.PowerPyramid
            || item == DLC3Content.Items.MasterBattery
            || item == DLC3Content.Items.MasterCore;
    }
}
