// Stand-in for RoR2 (absent here): the catalog of misc pickups (empty unless something registers one).
using System.Collections.Generic;

namespace RoR2
{
    public static partial class MiscPickupCatalog
    {
        private static readonly List<MiscPickupDef> defs = new List<MiscPickupDef>();
        public static int pickupCount => defs.Count;
        public static MiscPickupDef GetMiscDef(MiscPickupIndex miscPickupIndex) => miscPickupIndex >= 0 && (int)miscPickupIndex < defs.Count ? defs[(int)miscPickupIndex] : null;
        internal static void StandInAdd(IEnumerable<MiscPickupDef> miscDefs)
        {
            foreach (var def in miscDefs) { def.miscPickupIndex = (MiscPickupIndex)defs.Count; defs.Add(def); }
        }
    }
}
