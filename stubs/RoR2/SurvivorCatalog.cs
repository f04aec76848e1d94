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
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs
        {
            get { var sorted = new List<SurvivorDef>(survivorDefs); sorted.Sort((a, b) => a.desiredSortPosition.CompareTo(b.desiredSortPosition)); return sorted; }
        }
        public static int survivorCount => survivorDefs.Count;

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
        public static SurvivorDef FindSurvivorDef(string survivorName) => survivorDefs.Find(def => def.cachedName == survivorName);
        public static SurvivorIndex FindSurvivorIndex(string survivorName) { SurvivorDef def = FindSurvivorDef(survivorName); return def ? def.survivorIndex : SurvivorIndex.None; }
        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab) => survivorDefs.Find(def => def.bodyPrefab == bodyPrefab);
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex bodyIndex)
        {
            foreach (SurvivorDef def in survivorDefs)
                if (def.bodyPrefab && BodyCatalog.FindBodyIndex(def.bodyPrefab) == bodyIndex) return def.survivorIndex;
            return SurvivorIndex.None;
        }
        public static BodyIndex GetBodyIndexFromSurvivorIndex(SurvivorIndex survivorIndex)
        {
            SurvivorDef def = GetSurvivorDef(survivorIndex);
            return def && def.bodyPrefab ? BodyCatalog.FindBodyIndex(def.bodyPrefab) : BodyIndex.None;
        }
    }
}
