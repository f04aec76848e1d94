// Stand-in for RoR2 (absent here): PlayerCharacterMasterController, the link between a player's master, its NetworkUser and its body.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class PlayerCharacterMasterController : NetworkBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = instancesList.AsReadOnly();

        public NetworkUser networkUser;
        public PitchYawPair pitchYaw;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;
        public GameObject bodyObject => body ? body.gameObject : null;
        public bool isConnected => networkUser;
        /// <summary>
        /// Always true in this stub; in RoR2 it is true only where the local side has authority
        /// over this master.
        /// </summary>
        public bool hasEffectiveAuthority => true;

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        private void OnDisable() => instancesList.Remove(this);

        public string GetDisplayName() => networkUser ? networkUser.userName : name;
    }
}
