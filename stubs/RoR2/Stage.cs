// Stand-in for RoR2 (absent here): Stage, the running stage: its SceneDef, start time, player respawns and begin events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin;
        public static event Action<Stage> onServerStageComplete;
        public static event Action<Stage> onStageStartGlobal;

        public SceneDef sceneDef;
        public float entryTime;
        public bool completed;

        private void Awake() => instance = this;
        private void OnDestroy() { if (instance == this) instance = null; }

        /// <summary>
        /// Spawn spots in this stub are a fixed line along x, 2 m per slot (slot 3 is at x = 6),
        /// not the stage's spawn points as in RoR2.
        /// </summary>
        public Vector3 GetPlayerSpawnPosition(int slot) => new Vector3(slot * 2f, 0f, 0f);

        public CharacterBody RespawnCharacter(CharacterMaster characterMaster)
        {
            int slot = 0;
            while (slot < PlayerCharacterMasterController.instances.Count && PlayerCharacterMasterController.instances[slot].master != characterMaster) slot++;
            return characterMaster.Respawn(GetPlayerSpawnPosition(slot), Quaternion.identity, false);
        }

        public void StandInBegin()
        {
            entryTime = Run.instance ? Run.instance.fixedTime : 0f;
            foreach (PlayerCharacterMasterController player in new List<PlayerCharacterMasterController>(PlayerCharacterMasterController.instances))
                if (player && player.master) RespawnCharacter(player.master);
            onServerStageBegin?.Invoke(this);
            onStageStartGlobal?.Invoke(this);
        }

        public void StandInComplete()
        {
            completed = true;
            onServerStageComplete?.Invoke(this);
        }
    }
}
