// Stand-in for RoR2 (absent here): the catalog of equipment (filled by content packs).
using System.Collections.Generic;

namespace RoR2
{
    public static partial class EquipmentCatalog
    {
        private static readonly List<EquipmentDef> defs = new List<EquipmentDef>();
        public static int equipmentCount => defs.Count;
        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => equipmentIndex >= 0 && (int)equipmentIndex < defs.Count ? defs[(int)equipmentIndex] : null;

        internal static void StandInAdd(IEnumerable<EquipmentDef> equipmentDefs)
        {
            foreach (var def in equipmentDefs)
            {
                if (!def || defs.Contains(def)) continue;
                def.equipmentIndex = (EquipmentIndex)defs.Count;
                defs.Add(def);
            }
            PickupCatalog.StandInRebuild();
        }
    }
}
