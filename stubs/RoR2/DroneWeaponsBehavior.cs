// Stand-in for RoR2 (absent here): DroneWeaponsBehavior, the Spare Drone Parts item behaviour that spawns a drone deployable for its owner.
using UnityEngine;

namespace RoR2
{
    public partial class DroneWeaponsBehavior : MonoBehaviour
    {
        public bool hasSpawnedDrone;
        public float spawnDelay;
        public int respawnCount;

        public void RespawnNow()
        {
            hasSpawnedDrone = true;
            spawnDelay = 0f;
            respawnCount++;
        }
    }
}
