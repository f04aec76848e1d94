// Stand-in for RoR2 (absent here): SpawnCard, what a director can spawn (prefab, hull, node graph and flags) and how it spawns.
using System;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public partial class SpawnCard : ScriptableObject
    {
        public partial struct SpawnResult
        {
            public GameObject spawnedInstance;
            public DirectorSpawnRequest spawnRequest;
            public Vector3 position;
            public Quaternion rotation;
            public bool success;
        }

        public GameObject prefab;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags requiredFlags;
        public NodeFlags forbiddenFlags;
        public int directorCreditCost;

        public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            SpawnResult result = Spawn(position, rotation, spawnRequest);
            result.spawnRequest = spawnRequest;
            result.position = position;
            result.rotation = rotation;
            if (result.success) spawnRequest?.onSpawnedServer?.Invoke(result);
            return result;
        }

        protected virtual SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            if (!prefab) return default;
            GameObject spawned = Instantiate(prefab, position, rotation);
            return new SpawnResult { spawnedInstance = spawned, success = spawned };
        }
    }
}
