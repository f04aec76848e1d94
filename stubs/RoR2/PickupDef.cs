// Stand-in for RoR2 (absent here): the definition of a pickup (an item, equipment, drone or misc pickup).
using UnityEngine;

namespace RoR2
{
    public partial class PickupDef
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public string internalName;
        public string nameToken;
        public Color baseColor = Color.white;
        public Color darkColor = Color.gray;
        public Sprite iconSprite;
        public GameObject displayPrefab;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public DroneIndex droneIndex = DroneIndex.None;
        public MiscPickupIndex miscPickupIndex = MiscPickupIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
        public bool isLunar;
        public bool isBoss;
    }
}
