// Stand-in for RoR2 (absent here): Inventory, a master's item stacks (permanent, temporary, channeled, rented and effective) and equipment.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Inventory : NetworkBehaviour
    {
        public partial class ItemStacks
        {
            private int[] stacks = Array.Empty<int>();
            private void Ensure(int index) { if (index >= stacks.Length) Array.Resize(ref stacks, Math.Max(index + 1, ItemCatalog.itemCount)); }
            public int GetStackValue(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < stacks.Length ? stacks[(int)itemIndex] : 0;
            public void SetStackValue(ItemIndex itemIndex, int value) { if (itemIndex < 0) return; Ensure((int)itemIndex); stacks[(int)itemIndex] = value; }
            public void Clear() => Array.Clear(stacks, 0, stacks.Length);
            public int Length => stacks.Length;
        }

        public partial class TempItemsStorage
        {
            internal readonly ItemStacks stacks = new ItemStacks();
            internal readonly ItemStacks decay = new ItemStacks();
            public int GetItemStacks(ItemIndex itemIndex) => stacks.GetStackValue(itemIndex);
        }

        public static event Action<Inventory> onInventoryChangedGlobal;
        public event Action onInventoryChanged;

        public readonly ItemStacks permanentItemStacks = new ItemStacks();
        public readonly ItemStacks channeledItemStacks = new ItemStacks();
        public readonly ItemStacks rentalItemStacks = new ItemStacks();
        public readonly ItemStacks effectiveItemStacks = new ItemStacks();
        public readonly TempItemsStorage tempItemsStorage = new TempItemsStorage();
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        private KeyItemIndex keyItemIndex = KeyItemIndex.None;

        private void OnDestroy() => On.RoR2.Inventory.Chain_OnDestroy(s => s.OnDestroyBody())(this);
        private void OnDestroyBody() { }

        public int GetItemCountEffective(ItemIndex itemIndex) => effectiveItemStacks.GetStackValue(itemIndex);
        public int GetItemCountEffective(ItemDef itemDef) => itemDef ? GetItemCountEffective(itemDef.itemIndex) : 0;
        public int GetItemCount(ItemIndex itemIndex) => GetItemCountEffective(itemIndex);
        public int GetItemCount(ItemDef itemDef) => GetItemCountEffective(itemDef);
        public int GetItemCountPermanent(ItemIndex itemIndex) => permanentItemStacks.GetStackValue(itemIndex);
        public int GetItemCountPermanent(ItemDef itemDef) => itemDef ? GetItemCountPermanent(itemDef.itemIndex) : 0;
        public int GetItemCountTemp(ItemIndex itemIndex) => tempItemsStorage.GetItemStacks(itemIndex);
        public int GetItemCountTemp(ItemDef itemDef) => itemDef ? GetItemCountTemp(itemDef.itemIndex) : 0;
        public int GetItemCountChanneled(ItemIndex itemIndex) => channeledItemStacks.GetStackValue(itemIndex);
        public int GetItemCountChanneled(ItemDef itemDef) => itemDef ? GetItemCountChanneled(itemDef.itemIndex) : 0;
        public int GetItemCountRented(ItemIndex itemIndex) => rentalItemStacks.GetStackValue(itemIndex);
        public int GetItemCountRented(ItemDef itemDef) => itemDef ? GetItemCountRented(itemDef.itemIndex) : 0;
        public int GetItemCountTotal(ItemIndex itemIndex)
            => GetItemCountPermanent(itemIndex) + GetItemCountTemp(itemIndex) + GetItemCountChanneled(itemIndex) + GetItemCountRented(itemIndex);
        public int GetItemCountTotal(ItemDef itemDef) => itemDef ? GetItemCountTotal(itemDef.itemIndex) : 0;

        public void GiveItemPermanent(ItemIndex itemIndex, int count = 1) => Change(permanentItemStacks, itemIndex, count);
        public void GiveItemPermanent(ItemDef itemDef, int count = 1) { if (itemDef) GiveItemPermanent(itemDef.itemIndex, count); }
        public void RemoveItemPermanent(ItemIndex itemIndex, int count = 1) => Change(permanentItemStacks, itemIndex, -count);
        public void RemoveItemPermanent(ItemDef itemDef, int count = 1) { if (itemDef) RemoveItemPermanent(itemDef.itemIndex, count); }
        public void ResetItemPermanent(ItemIndex itemIndex) => Change(permanentItemStacks, itemIndex, -GetItemCountPermanent(itemIndex));
        public void ResetItemPermanent(ItemDef itemDef) { if (itemDef) ResetItemPermanent(itemDef.itemIndex); }
        public void GiveItemTemp(ItemIndex itemIndex, float count = 1f)
        {
            tempItemsStorage.decay.SetStackValue(itemIndex, 1);
            Change(tempItemsStorage.stacks, itemIndex, Mathf.RoundToInt(count));
        }
        public void GiveItemTemp(ItemDef itemDef, float count = 1f) { if (itemDef) GiveItemTemp(itemDef.itemIndex, count); }
        public void ResetItemTemp(ItemIndex itemIndex) => Change(tempItemsStorage.stacks, itemIndex, -GetItemCountTemp(itemIndex));
        public void ResetItemTemp(ItemDef itemDef) { if (itemDef) ResetItemTemp(itemDef.itemIndex); }
        public void RemoveItemChanneled(ItemIndex itemIndex, int count = 1) => Change(channeledItemStacks, itemIndex, -count);
        public void RemoveItemChanneled(ItemDef itemDef, int count = 1) { if (itemDef) RemoveItemChanneled(itemDef.itemIndex, count); }
        public void ResetItemRented(ItemIndex itemIndex) => Change(rentalItemStacks, itemIndex, -GetItemCountRented(itemIndex));
        public void ResetItemRented(ItemDef itemDef) { if (itemDef) ResetItemRented(itemDef.itemIndex); }
        public void GiveItem(ItemIndex itemIndex, int count = 1) => GiveItemPermanent(itemIndex, count);
        public void GiveItem(ItemDef itemDef, int count = 1) => GiveItemPermanent(itemDef, count);
        public void RemoveItem(ItemIndex itemIndex, int count = 1) => RemoveItemPermanent(itemIndex, count);
        public void RemoveItem(ItemDef itemDef, int count = 1) => RemoveItemPermanent(itemDef, count);

        /// <summary>
        /// There is no server check or network sync here; in RoR2, item changes run only on the
        /// server, calls made elsewhere log a warning, and the inventory is marked dirty so clients
        /// get the new stacks.
        /// </summary>
        private void Change(ItemStacks stacks, ItemIndex itemIndex, int delta)
        {
            if (!ItemCatalog.IsIndexValid(itemIndex) || delta == 0) return;
            int value = Mathf.Max(0, stacks.GetStackValue(itemIndex) + delta);
            stacks.SetStackValue(itemIndex, value);
            if (GetItemCountTotal(itemIndex) > 0) { if (!itemAcquisitionOrder.Contains(itemIndex)) itemAcquisitionOrder.Add(itemIndex); }
            else itemAcquisitionOrder.Remove(itemIndex);
            UpdateEffectiveItemStacks(itemIndex);
            HandleInventoryChanged();
        }

        public void UpdateEffectiveItemStacks(ItemIndex itemIndex)
            => On.RoR2.Inventory.Chain_UpdateEffectiveItemStacks((s, i) => s.UpdateEffectiveItemStacksBody(i))(this, itemIndex);

        private void UpdateEffectiveItemStacksBody(ItemIndex itemIndex)
        {
            effectiveItemStacks.SetStackValue(itemIndex, GetItemCountTotal(itemIndex));
        }

        public int GetTotalItemCountOfTier(ItemTier itemTier)
            => On.RoR2.Inventory.Chain_GetTotalItemCountOfTier((s, t) => s.GetTotalItemCountOfTierBody(t))(this, itemTier);

        private int GetTotalItemCountOfTierBody(ItemTier itemTier)
        {
            int total = 0;
            foreach (var index in itemAcquisitionOrder)
            {
                var def = ItemCatalog.GetItemDef(index);
                if (def && def.tier == itemTier) total += GetItemCountEffective(index);
            }
            return total;
        }

        public void InventoryChangedHandler(Action<Inventory> callback)
        {
            HandleInventoryChanged();
            callback?.Invoke(this);
        }

        private void HandleInventoryChanged()
        {
            onInventoryChanged?.Invoke();
            onInventoryChangedGlobal?.Invoke(this);
            var master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            if (body) body.OnInventoryChanged();
        }
        public KeyItemIndex GetKeyItemIndex() => keyItemIndex;
        public void SetKeyItemIndex(KeyItemIndex index) { keyItemIndex = index; HandleInventoryChanged(); }
    }
}
