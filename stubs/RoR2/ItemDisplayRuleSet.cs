// Stand-in for RoR2 (absent here): ItemDisplayRuleSet, display rules keyed by item/equipment/key item asset, resolved to catalog indexes at runtime.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        [System.Serializable]
        public struct KeyAssetRuleGroup
        {
            public Object keyAsset;
            public AssetReference keyAssetAddress;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = System.Array.Empty<KeyAssetRuleGroup>();
        public DisplayRuleGroup[] runtimeItemRuleGroups = System.Array.Empty<DisplayRuleGroup>();
        public DisplayRuleGroup[] runtimeEquipmentRuleGroups = System.Array.Empty<DisplayRuleGroup>();
        public DisplayRuleGroup[] runtimeKeyItemRuleGroups = System.Array.Empty<DisplayRuleGroup>();

        public bool isEmpty => keyAssetRuleGroups == null || keyAssetRuleGroups.Length == 0;

        public DisplayRuleGroup FindDisplayRuleGroup(Object keyAsset)
        {
            if (keyAsset && keyAssetRuleGroups != null)
                foreach (var g in keyAssetRuleGroups) if (g.keyAsset == keyAsset) return g.displayRuleGroup;
            return DisplayRuleGroup.empty;
        }

        public void SetDisplayRuleGroup(Object keyAsset, DisplayRuleGroup displayRuleGroup)
        {
            var groups = new List<KeyAssetRuleGroup>(keyAssetRuleGroups ?? System.Array.Empty<KeyAssetRuleGroup>());
            int i = groups.FindIndex(g => g.keyAsset == keyAsset);
            var entry = new KeyAssetRuleGroup { keyAsset = keyAsset, displayRuleGroup = displayRuleGroup };
            if (i >= 0) groups[i] = entry; else groups.Add(entry);
            keyAssetRuleGroups = groups.ToArray();
            GenerateRuntimeValues();
        }

        public void GenerateRuntimeValues() { var e = GenerateRuntimeValuesAsync(); while (e.MoveNext()) { } }

        public IEnumerator GenerateRuntimeValuesAsync()
        {
            var items = new DisplayRuleGroup[ItemCatalog.itemCount];
            var equipment = new DisplayRuleGroup[EquipmentCatalog.equipmentCount];
            var keyItems = new DisplayRuleGroup[KeyItemCatalog.keyItemCount];
            foreach (var g in keyAssetRuleGroups ?? System.Array.Empty<KeyAssetRuleGroup>())
            {
                if (g.keyAsset is ItemDef item && item.itemIndex >= 0 && (int)item.itemIndex < items.Length) items[(int)item.itemIndex] = g.displayRuleGroup;
                else if (g.keyAsset is EquipmentDef eq && eq.equipmentIndex >= 0 && (int)eq.equipmentIndex < equipment.Length) equipment[(int)eq.equipmentIndex] = g.displayRuleGroup;
                else if (g.keyAsset is KeyItemDef key && key.keyItemIndex >= 0 && (int)key.keyItemIndex < keyItems.Length) keyItems[(int)key.keyItemIndex] = g.displayRuleGroup;
                yield return null;
            }
            runtimeItemRuleGroups = items;
            runtimeEquipmentRuleGroups = equipment;
            runtimeKeyItemRuleGroups = keyItems;
        }

        private static DisplayRuleGroup Get(DisplayRuleGroup[] groups, int index)
            => groups != null && index >= 0 && index < groups.Length ? groups[index] : DisplayRuleGroup.empty;

        public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex itemIndex) => Get(runtimeItemRuleGroups, (int)itemIndex);
        public DisplayRuleGroup GetEquipmentDisplayRuleGroup(EquipmentIndex equipmentIndex) => Get(runtimeEquipmentRuleGroups, (int)equipmentIndex);
        public DisplayRuleGroup GetKeyItemDisplayRuleGroup(KeyItemIndex keyItemIndex) => Get(runtimeKeyItemRuleGroups, (int)keyItemIndex);
    }
}
