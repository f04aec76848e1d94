// Stand-in for RoR2 (absent here): DroneDef, a drone kind: its body and master prefabs, item tier and whether it can be scrapped.
using UnityEngine;

namespace RoR2
{
    public partial class DroneDef : ScriptableObject
    {
        public DroneIndex droneIndex = DroneIndex.None;
        public GameObject bodyPrefab;
        public GameObject masterPrefab;
        public ItemTier tier = ItemTier.Tier1;
        public bool canScrap = true;
        public string nameToken;
    }
}
