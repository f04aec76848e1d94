// Stand-in for RoR2 (absent here): the definition of an equipment.
using UnityEngine;

namespace RoR2
{
    public partial class EquipmentDef : ScriptableObject
    {
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public float cooldown;
        public bool isLunar;
        public bool isBoss;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public EquipmentIndex equipmentIndex { get; set; } = EquipmentIndex.None;
    }
}
