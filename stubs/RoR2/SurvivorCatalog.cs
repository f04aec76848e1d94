// Stand-in for RoR2 (absent here): SurvivorCatalog, the registered SurvivorDefs, found by index, name or body.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static ResourceAvailability availability;
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;

        public static void StandInAdd(IEnumerable<SurvivorDef> defs)
        {
            foreach (SurvivorDef def in defs)
            {
                if (!def || survivorDefs.Contains(def)) continue;
                def.survivorIndex = (SurvivorIndex)survivorDefs.Count;
                survivorDefs.Add(def);
            }
            availability.MakeAvailable();
        }

        public static SurvivorDef GetSurvivorDef(SurvivorIndex survivorIndex) => (int)survivorIndex >= 0 && (int)survivorIndex < survivorDefs.Count ? survivorDefs[(int)survivorIndex] : null;
        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab) => survivorDefs.Find(def => def.bodyPrefab == bodyPrefab);
        public static BodyIndex GetBodyIndexFromSurvivorIndex(SurvivorIndex survivorIndex)
        {
            SurvivorDef def = GetSurvivorDef(survivorIndex);
            return def && def.bodyPrefab ? BodyCatalog.FindBodyIndex(def.bodyPrefab) : BodyIndex.None;
        }
    }
}
