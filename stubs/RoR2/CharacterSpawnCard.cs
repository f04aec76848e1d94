// Stand-in for RoR2 (absent here): CharacterSpawnCard, a SpawnCard whose prefab is a master, spawned through MasterSummon.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterSpawnCard : SpawnCard
    {
        /// <summary>
        /// The game's CharacterSpawnCard also applies the card's loadout and grants its items and
        /// equipment to the spawned master; this stub does neither.
        /// </summary>
        protected override SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            var summon = new MasterSummon
            {
                masterPrefab = prefab,
                position = position,
                rotation = rotation,
                summonerBodyObject = spawnRequest?.summonerBodyObject,
                teamIndexOverride = spawnRequest?.teamIndexOverride,
                ignoreTeamMemberLimit = spawnRequest != null && spawnRequest.ignoreTeamMemberLimit,
                preSpawnSetupCallback = master => PreSpawnSetup(master)
            };
            CharacterMaster spawned = summon.Perform();
            return new SpawnResult { spawnedInstance = spawned ? spawned.gameObject : null, success = spawned };
        }

        protected virtual void PreSpawnSetup(CharacterMaster master) { }
    }
}
