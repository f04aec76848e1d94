// Stand-in for RoR2 (absent here): the catalog of body prefabs (stand-in game bodies as they are built, plus the content packs' ones).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class BodyCatalog
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        private static readonly Dictionary<string, BodyIndex> byName = new Dictionary<string, BodyIndex>();
        public static ResourceAvailability availability;
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => bodyIndex >= 0 && (int)bodyIndex < prefabs.Count ? prefabs[(int)bodyIndex] : null;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex bodyIndex) { var p = GetBodyPrefab(bodyIndex); return p ? p.GetComponent<CharacterBody>() : null; }
        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex bodyIndex) { var p = GetBodyPrefab(bodyIndex); return p ? p.GetComponents<GenericSkill>() : null; }
        public static BodyIndex FindBodyIndex(string bodyName) => bodyName != null && byName.TryGetValue(bodyName, out var i) ? i : BodyIndex.None;
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            if (!bodyObject) return BodyIndex.None;
            var body = bodyObject.GetComponent<CharacterBody>();
            if (body && body.bodyIndex != BodyIndex.None) return body.bodyIndex;
            int i = prefabs.IndexOf(bodyObject);
            return i >= 0 ? (BodyIndex)i : FindBodyIndex(bodyObject.name.Replace("(Clone)", ""));
        }
        public static BodyIndex FindBodyIndex(CharacterBody body) => body ? FindBodyIndex(body.gameObject) : BodyIndex.None;
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
        public static GameObject FindBodyPrefab(CharacterBody body) => GetBodyPrefab(FindBodyIndex(body));

        internal static void StandInRegister(GameObject prefab)
        {
            if (!prefab || prefabs.Contains(prefab)) return;
            var index = (BodyIndex)prefabs.Count;
            prefabs.Add(prefab);
            byName[prefab.name] = index;
            var body = prefab.GetComponent<CharacterBody>();
            if (body) body.bodyIndex = index;
        }

        internal static void StandInAdd(IEnumerable<GameObject> bodyPrefabs)
        {
            foreach (var prefab in bodyPrefabs) StandInRegister(prefab);
            availability.MakeAvailable();
        }
    }
}
