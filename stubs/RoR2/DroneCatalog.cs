// Stand-in for RoR2 (absent here): DroneCatalog, the registered DroneDefs, found by index or by body.
using System.Collections.Generic;

namespace RoR2
{
    public static partial class DroneCatalog
    {
        private static readonly List<DroneDef> droneDefs = new List<DroneDef>();
        public static int droneCount => droneDefs.Count;

        public static void StandInAdd(IEnumerable<DroneDef> defs)
        {
            foreach (DroneDef def in defs)
            {
                if (!def || droneDefs.Contains(def)) continue;
                def.droneIndex = (DroneIndex)droneDefs.Count;
                droneDefs.Add(def);
            }
        }

        public static DroneDef GetDroneDef(DroneIndex droneIndex) => (int)droneIndex >= 0 && (int)droneIndex < droneDefs.Count ? droneDefs[(int)droneIndex] : null;

        public static DroneIndex GetDroneIndexFromBodyIndex(BodyIndex bodyIndex)
        {
            foreach (DroneDef def in droneDefs)
                if (def.bodyPrefab && BodyCatalog.FindBodyIndex(def.bodyPrefab) == bodyIndex) return def.droneIndex;
            return DroneIndex.None;
        }
    }
}
