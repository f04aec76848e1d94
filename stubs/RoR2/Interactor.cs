// Stand-in for RoR2 (absent here): Interactor, a body's ability to use interactables within reach (plain distance).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Interactor : NetworkBehaviour
    {
        public float maxInteractionDistance = 3f;
        public static readonly List<MonoBehaviour> standInInteractables = new List<MonoBehaviour>();

        /// <summary>
        /// Ignores the ray and its distance, unlike RoR2, which raycasts first and then checks an
        /// overlap sphere; here the nearest listed interactable within overlapRadius plus
        /// maxInteractionDistance wins.
        /// </summary>
        public GameObject FindBestInteractableObject(Ray raycastRay, float maxRaycastDistance, Vector3 overlapPosition, float overlapRadius)
        {
            GameObject best = null;
            float bestSqr = float.PositiveInfinity;
            foreach (MonoBehaviour behaviour in standInInteractables)
            {
                if (!behaviour || !(behaviour is IInteractable interactable) || !behaviour.isActiveAndEnabled) continue;
                if (interactable.GetInteractability(this) == Interactability.Disabled) continue;
                float sqr = (behaviour.transform.position - overlapPosition).sqrMagnitude;
                if (sqr <= (overlapRadius + maxInteractionDistance) * (overlapRadius + maxInteractionDistance) && sqr < bestSqr) { bestSqr = sqr; best = behaviour.gameObject; }
            }
            return best;
        }

        public void AttemptInteraction(GameObject interactableObject) => PerformInteraction(interactableObject);

        public void PerformInteraction(GameObject interactableObject)
        {
            if (!interactableObject) return;
            IInteractable interactable = interactableObject.GetComponent<IInteractable>();
            if (interactable == null || interactable.GetInteractability(this) != Interactability.Available) return;
            interactable.OnInteractionBegin(this);
            if (GlobalEventManager.instance) GlobalEventManager.instance.OnInteractionBegin(this, interactable, interactableObject);
        }
    }
}
