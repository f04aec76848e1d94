// Stand-in for RoR2 (absent here): DronesDropDynamiteBehaviour, the Box of Dynamite item behaviour; spawns its drone when the delay has run out.
using UnityEngine;

namespace RoR2
{
    public partial class DronesDropDynamiteBehaviour : MonoBehaviour
    {
        public bool hasSpawnedDrone;
        public float spawnDelay = 1f;
        public int spawnCount;

        private void FixedUpdate()
        {
            if (hasSpawnedDrone) return;
            spawnDelay -= Time.fixedDeltaTime;
            if (spawnDelay > 0f) return;
            hasSpawnedDrone = true;
            spawnCount++;
        }
    }
}
