// Stand-in for RoR2 (absent here): DroneScrapperPickerController, the drone scrapper's menu: one option per drone the user may scrap.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class DroneScrapperPickerController : NetworkBehaviour
    {
        [Serializable]
        public partial struct Option
        {
            public NetworkInstanceId networkID;
            public bool isCarryingItems;
            public DroneIndex droneIndex;
            public int droneUpgradeCount;
            public static readonly Option Empty = new Option { droneIndex = DroneIndex.None };
        }

        public Option[] options = Array.Empty<Option>();
        public NetworkUIPromptController networkUIPromptController;
        public event Action<Option> onOptionChosen;

        private void Awake() => networkUIPromptController = GetComponent<NetworkUIPromptController>();

        public void SetOptionsServer(Option[] newOptions) => options = newOptions ?? Array.Empty<Option>();

        public void SubmitChoice(int choiceIndex)
        {
            if (choiceIndex < 0 || choiceIndex >= options.Length) return;
            onOptionChosen?.Invoke(options[choiceIndex]);
        }
    }
}
