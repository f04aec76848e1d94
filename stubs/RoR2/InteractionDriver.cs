// Stand-in for RoR2 (absent here): InteractionDriver, which turns the body's interact button into Interactor attempts on the nearest interactable.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class InteractionDriver : NetworkBehaviour
    {
        public Interactor interactor;
        public GameObject currentInteractable;

        private void Awake() => interactor = GetComponent<Interactor>();

        private void FixedUpdate()
        {
            if (!interactor) return;
            currentInteractable = interactor.FindBestInteractableObject(default, 0f, transform.position, interactor.maxInteractionDistance);
        }

        public GameObject FindBestInteractableObject() => currentInteractable;
    }
}
