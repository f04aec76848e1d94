// Stand-in for RoR2 (absent here): ProjectileCatalog, the registered projectile prefabs, found by index or name.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class ProjectileCatalog
    {
        private static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public static ResourceAvailability availability;

        public static void StandInAdd(IEnumerable<GameObject> prefabs)
        {
            foreach (GameObject prefab in prefabs)
                if (prefab && !projectilePrefabs.Contains(prefab)) projectilePrefabs.Add(prefab);
            availability.MakeAvailable();
        }
    }
}
