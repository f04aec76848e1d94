// Stand-in for RoR2 (absent here): EquipmentSlot, the body's equipment user (holds the active equipment index).
using UnityEngine;

namespace RoR2
{
    public partial class EquipmentSlot : MonoBehaviour
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public int stock;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
    }
}
