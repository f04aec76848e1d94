// Stand-in for RoR2 (absent here): PurchaseInteraction, an interactable that costs money (or other costs) and fires its purchase event.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class PurchaseInteraction : NetworkBehaviour, IInteractable
    {
        [Serializable] public partial class PurchaseEvent : UnityEvent<Interactor> { }

        public string displayNameToken;
        public string contextToken;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public int cost;
        public bool available = true;
        public bool isShrine;
        public Interactor lastActivator;
        public PurchaseEvent onPurchase = new PurchaseEvent();

        private void OnEnable() => Interactor.standInInteractables.Add(this);
        private void OnDisable() => Interactor.standInInteractables.Remove(this);

        public string GetContextString(Interactor activator) => Language.GetString(contextToken) + " (" + cost + ")";
        public bool ShouldShowOnScanner() => available;

        public Interactability GetInteractability(Interactor activator) => On.RoR2.PurchaseInteraction.Chain_GetInteractability((s, a) => s.GetInteractabilityBody(a))(this, activator);

        private Interactability GetInteractabilityBody(Interactor activator)
        {
            if (!available) return Interactability.Disabled;
            return CanBeAffordedByInteractor(activator) ? Interactability.Available : Interactability.ConditionsNotMet;
        }

        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            // In this stub any cost that is not money counts as affordable, and the purchase takes
            // only money. RoR2 instead checks and pays each cost type through its cost type
            // catalog.
            if (costType != CostTypeIndex.Money || cost <= 0) return true;
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            return body && body.master && body.master.money >= (uint)cost;
        }

        public void OnInteractionBegin(Interactor activator)
        {
            if (!CanBeAffordedByInteractor(activator)) return;
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            if (costType == CostTypeIndex.Money && cost > 0 && body && body.master) body.master.money -= (uint)cost;
            lastActivator = activator;
            onPurchase.Invoke(activator);
        }
    }
}
