// Stand-in for RoR2 (absent here): EffectManager. Effects show nothing here: each request is counted per prefab and otherwise ignored.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class EffectManager
    {
        private static readonly Dictionary<string, int> spawned = new Dictionary<string, int>();
        public static int StandInSpawnCount { get; private set; }
        public static IReadOnlyDictionary<string, int> StandInSpawnedByPrefab => spawned;

        private static void Count(GameObject prefab)
        {
            if (!prefab) return;
            StandInSpawnCount++;
            spawned[prefab.name] = spawned.TryGetValue(prefab.name, out int n) ? n + 1 : 1;
        }

        /// <summary>
        /// This only counts the request, while RoR2 instantiates the prefab and, when transmit is
        /// true, sends it to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => Count(effectPrefab);
        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit) { var def = EffectCatalog.GetEffectDef(effectIndex); if (def != null) Count(def.prefab); }
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) => Count(effectPrefab);
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) => Count(effectPrefab);
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, Color color, bool transmit) => Count(effectPrefab);
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) => Count(effectPrefab);
        /// <summary>
        /// This is always false in this stub, so callers take the unpooled path, while RoR2 can
        /// answer true when effect pooling is on.
        /// </summary>
        public static bool ShouldUsePooledEffect(GameObject effectPrefab) => false;
        /// <summary>
        /// This always gives null here, while RoR2 hands back an instance taken from its effect
        /// pool and activated.
        /// </summary>
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject effectPrefab, Transform parentTransform, bool inResetLocal) => null;
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation) => null;
    }
}
