// Stand-in for RoR2 (absent here): MasterCatalog, the registered master prefabs, found by index or name.
using System.Collections.Generic;
using RoR2.CharacterAI;
using UnityEngine;

namespace RoR2
{
    public static partial class MasterCatalog
    {
        /// <summary>
        /// MasterIndex is an enum with None = -1 here, unlike the game, where it is a struct whose
        /// missing value is MasterIndex.none.
        /// </summary>
        public enum MasterIndex { None = -1 }

        private static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        private static readonly Dictionary<GameObject, GameObject> standInMastersByBody = new Dictionary<GameObject, GameObject>();
        public static ResourceAvailability availability;

        public static IEnumerable<CharacterMaster> allMasters
        {
            get { foreach (GameObject prefab in masterPrefabs) { CharacterMaster master = prefab ? prefab.GetComponent<CharacterMaster>() : null; if (master) yield return master; } }
        }

        public static void StandInAdd(IEnumerable<GameObject> prefabs)
        {
            foreach (GameObject prefab in prefabs)
                if (prefab && !masterPrefabs.Contains(prefab)) masterPrefabs.Add(prefab);
            availability.MakeAvailable();
        }

        public static GameObject GetMasterPrefab(MasterIndex masterIndex) => (int)masterIndex >= 0 && (int)masterIndex < masterPrefabs.Count ? masterPrefabs[(int)masterIndex] : null;
        public static MasterIndex FindMasterIndex(string masterName) => (MasterIndex)masterPrefabs.FindIndex(prefab => prefab && prefab.name == masterName);
        public static MasterIndex FindMasterIndex(GameObject masterObject) => masterObject ? FindMasterIndex(masterObject.name.Replace("(Clone)", "")) : MasterIndex.None;
        public static GameObject FindMasterPrefab(string masterName) => GetMasterPrefab(FindMasterIndex(masterName));
        public static MasterIndex FindAiMasterIndexForBody(BodyIndex bodyIndex)
        {
            for (int i = 0; i < masterPrefabs.Count; i++)
            {
                CharacterMaster master = masterPrefabs[i] ? masterPrefabs[i].GetComponent<CharacterMaster>() : null;
                if (master && master.bodyPrefab && master.GetComponent<BaseAI>() && BodyCatalog.FindBodyIndex(master.bodyPrefab) == bodyIndex) return (MasterIndex)i;
            }
            return MasterIndex.None;
        }

        public static GameObject StandInMasterPrefabFor(GameObject bodyPrefab, string bodyName)
        {
            if (standInMastersByBody.TryGetValue(bodyPrefab, out GameObject cached) && cached) return cached;
            MasterIndex known = FindAiMasterIndexForBody(BodyCatalog.FindBodyIndex(bodyPrefab));
            if (known != MasterIndex.None) return standInMastersByBody[bodyPrefab] = GetMasterPrefab(known);
            var prefab = new GameObject(bodyName.Replace("Body", "") + "Master");
            StandIn.MarkAsset(prefab);
            prefab.AddComponent<Inventory>();
            prefab.AddComponent<MinionOwnership>();
            CharacterMaster master = prefab.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Monster;
            prefab.AddComponent<BaseAI>();
            return standInMastersByBody[bodyPrefab] = prefab;
        }
    }
}
