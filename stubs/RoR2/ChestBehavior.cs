// Stand-in for RoR2 (absent here): ChestBehavior, a chest that rolls its pickup and drops it when opened.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class ChestBehavior : NetworkBehaviour
    {
        public UniquePickup currentPickup = UniquePickup.none;
        public bool isOpened;

        public void Open()
        {
            if (isOpened) return;
            isOpened = true;
            if (currentPickup.pickupIndex.isValid) GenericPickupController.StandInCreate(currentPickup, transform.position + Vector3.up);
        }
    }
}
