// Stand-in for RoR2 (absent here): CombatSquad, a group of masters (e.g. a boss wave) that is defeated when its last member is gone.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CombatSquad : NetworkBehaviour
    {
        private readonly List<CharacterMaster> membersList = new List<CharacterMaster>();
        public int memberCount => membersList.Count;
        public bool defeatedServer { get; private set; }
        public event Action onDefeatedServer;
        public event Action<CharacterMaster> onMemberAddedServer;
        public event Action<CharacterMaster> onMemberLost;

        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);

        /// <summary>
        /// This stub polls every physics step and drops any member whose master or body is missing,
        /// so a master added before its body exists is dropped at the next step; the game's squad
        /// reacts to each member's death instead.
        /// </summary>
        private void FixedUpdate()
        {
            bool lostAny = false;
            for (int i = membersList.Count - 1; i >= 0; i--)
            {
                CharacterMaster member = membersList[i];
                if (member && member.GetBody()) continue;
                membersList.RemoveAt(i);
                lostAny = true;
                onMemberLost?.Invoke(member);
            }
            if (lostAny) TriggerDefeatIfEmptyServer();
        }

        public void AddMember(CharacterMaster memberMaster)
        {
            if (!memberMaster || membersList.Contains(memberMaster)) return;
            membersList.Add(memberMaster);
            onMemberAddedServer?.Invoke(memberMaster);
        }

        public void RemoveMember(CharacterMaster memberMaster)
        {
            if (membersList.Remove(memberMaster)) onMemberLost?.Invoke(memberMaster);
        }

        public bool ContainsMember(CharacterMaster master) => membersList.Contains(master);

        public void TriggerDefeatIfEmptyServer()
        {
            if (defeatedServer || membersList.Count > 0) return;
            defeatedServer = true;
            onDefeatedServer?.Invoke();
        }
    }
}
