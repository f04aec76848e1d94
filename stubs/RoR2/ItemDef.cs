// Stand-in for RoR2 (absent here): the definition of an item.
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public partial class ItemDef : ScriptableObject
    {
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public ItemTier deprecatedTier = ItemTier.NoTier;
        public ItemTierDef _itemTierDef;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public bool hidden;
        public bool canRemove = true;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public AssetReference pickupIconReference;
        public UnlockableDef unlockableDef;
        public ItemIndex itemIndex { get; set; } = ItemIndex.None;
        public ItemTier tier
        {
            get => _itemTierDef ? _itemTierDef.tier : deprecatedTier;
            set { _itemTierDef = ItemTierCatalog.GetItemTierDef(value); deprecatedTier = value; }
        }
        public Sprite GetIcon() => pickupIconSprite;
        public AssetReference GetIconReference() => pickupIconReference;
    }
}
