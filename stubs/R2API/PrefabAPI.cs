// Stand-in for R2API (absent here): clones of prefabs that stay assets, and the list of network-registered prefabs.
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static partial class PrefabAPI
    {
        private static GameObject holder;
        public static readonly List<GameObject> StandInNetworkPrefabs = new List<GameObject>();

        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder)
            {
                holder = new GameObject("PrefabAPI clones");
                holder.SetActive(false);
                StandIn.MarkAsset(holder);
            }
            // Made under an inactive asset holder so no Awake runs, then kept as an asset of its own.
            GameObject clone = Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            StandIn.MarkAsset(clone);
            clone.transform.SetParent(null);
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }

        public static void RegisterNetworkPrefab(this GameObject g)
        {
            if (!StandInNetworkPrefabs.Contains(g)) StandInNetworkPrefabs.Add(g);
        }
    }
}
