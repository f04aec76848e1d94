// Stand-in for RoR2 (absent here): the index of an equipment in EquipmentCatalog.
namespace RoR2
{
    public enum EquipmentIndex { None = -1 }
}
