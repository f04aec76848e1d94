// Stand-in for RoR2 (absent here): ItemInventoryDisplay, the HUD row of an inventory's items: item counts and the acquisition order are read on each inventory change, and at the next frame one ItemIcon is kept per item with a stack that is not hidden.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public partial class ItemInventoryDisplay : MonoBehaviour
    {
        public Inventory inventory { get; private set; }
        public int[] itemStacks = new int[0];
        public ItemIndex[] itemOrder = new ItemIndex[0];
        public int itemOrderCount;
        public HashSet<ItemIndex> disabledItems = new HashSet<ItemIndex>();
        public List<ItemIcon> itemIcons = new List<ItemIcon>();
        private bool inventoryWasValid;
        private bool updateRequestPending;

        public void SetSubscribedInventory(Inventory newInventory)
        {
            if (inventory == newInventory) return;
            if (inventory) inventory.onInventoryChanged -= OnInventoryChanged;
            inventory = newInventory;
            inventoryWasValid = inventory;
            if (inventory && isActiveAndEnabled) inventory.onInventoryChanged += OnInventoryChanged;
            OnInventoryChanged();
        }

        private void OnEnable()
        {
            if (inventory) { inventory.onInventoryChanged -= OnInventoryChanged; inventory.onInventoryChanged += OnInventoryChanged; }
            OnInventoryChanged();
        }

        private void OnDisable()
        {
            if (inventory) inventory.onInventoryChanged -= OnInventoryChanged;
        }

        private void Update()
        {
            if (inventoryWasValid && !inventory) { inventoryWasValid = false; OnInventoryChanged(); }
            if (updateRequestPending) { updateRequestPending = false; UpdateDisplay(); }
        }

        public void OnInventoryChanged() => On.RoR2.UI.ItemInventoryDisplay.Chain_OnInventoryChanged(s => s.OnInventoryChangedBody())(this);

        private void OnInventoryChangedBody()
        {
            if (!isActiveAndEnabled) return;
            int count = ItemCatalog.itemCount;
            if (itemStacks.Length != count) itemStacks = new int[count];
            System.Array.Clear(itemStacks, 0, itemStacks.Length);
            disabledItems.Clear();
            if (inventory)
                for (int i = 0; i < count; i++) itemStacks[i] = inventory.GetItemCount((ItemIndex)i);
            itemOrder = inventory ? inventory.itemAcquisitionOrder.ToArray() : new ItemIndex[0];
            itemOrderCount = itemOrder.Length;
            updateRequestPending = true;
        }

        public void UpdateDisplay() => On.RoR2.UI.ItemInventoryDisplay.Chain_UpdateDisplay(s => s.UpdateDisplayBody())(this);

        private void UpdateDisplayBody()
        {
            itemIcons.RemoveAll(icon => !icon);
            List<ItemIndex> shown = new List<ItemIndex>();
            for (int i = 0; i < itemOrderCount; i++)
                if (itemStacks[(int)itemOrder[i]] > 0 && !ItemCatalog.GetItemDef(itemOrder[i]).hidden) shown.Add(itemOrder[i]);
            while (itemIcons.Count > shown.Count)
            {
                ItemIcon last = itemIcons[itemIcons.Count - 1];
                itemIcons.RemoveAt(itemIcons.Count - 1);
                if (last) Destroy(last.gameObject);
            }
            // Icons are only created and filled, never positioned or scaled, unlike RoR2, which
            // lays them out in rows across the display.
            while (itemIcons.Count < shown.Count)
            {
                itemIcons.Add(ItemIcon.StandInCreate(transform));
            }
            for (int i = 0; i < shown.Count; i++)
            {
                ItemIndex index = shown[i];
                itemIcons[i].SetItemIndex(index, itemStacks[(int)index], disabledItems.Contains(index));
            }
        }
    }
}
