// Stand-in for RoR2 (absent here): NetworkUIPromptController, which remembers which player's master is using a prompt (a picker menu).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class NetworkUIPromptController : NetworkBehaviour
    {
        public CharacterMaster currentParticipantMaster { get; private set; }
        public bool inUse => currentParticipantMaster;

        public void SetParticipantMasterFromInteractor(Interactor interactor)
        {
            CharacterBody body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            currentParticipantMaster = body ? body.master : null;
        }

        public void ClearParticipant() => currentParticipantMaster = null;
    }
}
