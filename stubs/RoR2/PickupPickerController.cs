// Stand-in for RoR2 (absent here): PickupPickerController, an interactable that offers a choice of pickups (e.g. a Lemurian egg, a command cube).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class PickupPickerController : NetworkBehaviour, IInteractable
    {
        [Serializable]
        public partial struct Option
        {
            public UniquePickup pickup;
            public bool available;
            public PickupIndex pickupIndex => pickup.pickupIndex;
        }

        [Serializable] public partial class PickupIndexUnityEvent : UnityEvent<int> { }

        public string contextString;
        public bool available = true;
        public Option[] options = Array.Empty<Option>();
        public Interactor interactor;
        public NetworkUIPromptController networkUIPromptController;
        public PickupIndexUnityEvent onPickupSelected = new PickupIndexUnityEvent();

        private void Awake() => networkUIPromptController = GetComponent<NetworkUIPromptController>();
        private void OnEnable() => Interactor.standInInteractables.Add(this);
        private void OnDisable() => Interactor.standInInteractables.Remove(this);

        public string GetContextString(Interactor activator) => Language.GetString(contextString);
        public bool ShouldShowOnScanner() => available;

        public Interactability GetInteractability(Interactor activator) => On.RoR2.PickupPickerController.Chain_GetInteractability((s, a) => s.GetInteractabilityBody(a))(this, activator);

        private Interactability GetInteractabilityBody(Interactor activator)
        {
            if (!available) return Interactability.Disabled;
            if (networkUIPromptController && networkUIPromptController.inUse) return Interactability.ConditionsNotMet;
            return Interactability.Available;
        }

        public void OnInteractionBegin(Interactor activator)
        {
            interactor = activator;
            if (networkUIPromptController) networkUIPromptController.SetParticipantMasterFromInteractor(activator);
        }

        public void SetOptionsServer(Option[] newOptions) => options = newOptions ?? Array.Empty<Option>();

        public void SubmitChoice(int choiceIndex)
        {
            if (choiceIndex < 0 || choiceIndex >= options.Length || !options[choiceIndex].available) return;
            onPickupSelected.Invoke(options[choiceIndex].pickupIndex.value);
            if (networkUIPromptController) networkUIPromptController.ClearParticipant();
        }
    }
}
