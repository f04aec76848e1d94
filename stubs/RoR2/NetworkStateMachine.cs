// Stand-in for RoR2 (absent here): NetworkStateMachine, the list of a body's state machines that are networked (numbered in order).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];

        private void Awake()
        {
            for (int i = 0; i < stateMachines.Length; i++)
            {
                if (!stateMachines[i]) continue;
                stateMachines[i].networkIndex = i;
                stateMachines[i].networker = this;
            }
        }
    }
}
