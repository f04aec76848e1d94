// Stand-in for RoR2 (absent here): GenericPickupController, a pickup lying in the world that a body in reach takes (item into inventory, message sent).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class GenericPickupController : NetworkBehaviour
    {
        public UniquePickup pickup;
        public PickupIndex pickupIndex { get => pickup.pickupIndex; set => pickup = new UniquePickup(value); }
        public bool consumed;
        public float pickupRadius = 1.5f;

        public static GenericPickupController StandInCreate(UniquePickup pickup, Vector3 position)
        {
            var pickupObject = new GameObject("GenericPickup");
            pickupObject.transform.position = position;
            var controller = pickupObject.AddComponent<GenericPickupController>();
            controller.pickup = pickup;
            return controller;
        }

        /// <summary>
        /// Bodies are found here by polling their distance against pickupRadius on each physics
        /// step, whereas the game's pickup reacts to its trigger collider.
        /// </summary>
        private void FixedUpdate()
        {
            if (consumed) return;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || (body.transform.position - transform.position).sqrMagnitude > pickupRadius * pickupRadius) continue;
                OnTriggerStay(body.GetComponent<Collider>(), body);
                if (consumed) return;
            }
        }

        private void OnTriggerStay(Collider other, CharacterBody body) => AttemptGrant(body);

        public void AttemptGrant(CharacterBody body)
        {
            if (consumed || !body || !BodyHasPickupPermission(body, pickup)) return;
            PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null) return;
            Inventory inventory = body.inventory;
            // Only items are granted; an equipment pickup is consumed without reaching the body,
            // unlike the game, which equips it.
            if (def.itemIndex != ItemIndex.None) inventory.GiveItemPermanent(def.itemIndex, 1);
            consumed = true;
            SendPickupMessage(body.master, pickup, 1);
            Destroy(gameObject);
        }

        public static bool BodyHasPickupPermission(CharacterBody body, UniquePickup pickupState)
            => On.RoR2.GenericPickupController.Chain_BodyHasPickupPermission((b, p) => BodyHasPickupPermissionBody(b, p))(body, pickupState);

        private static bool BodyHasPickupPermissionBody(CharacterBody body, UniquePickup pickupState)
            => body && body.master && body.inventory && pickupState.pickupIndex.isValid;

        public static void SendPickupMessage(CharacterMaster master, UniquePickup pickup, int addedQuantity)
            => On.RoR2.GenericPickupController.Chain_SendPickupMessage_CharacterMaster_UniquePickup_int((m, p, q) => SendPickupMessageBody(m, p, q))(master, pickup, addedQuantity);

        private static void SendPickupMessageBody(CharacterMaster master, UniquePickup pickup, int addedQuantity)
            => HandlePickupMessage(master, pickup, addedQuantity);

        private static void HandlePickupMessage(CharacterMaster master, UniquePickup pickup, int addedQuantity)
        {
            if (master) CharacterMasterNotificationQueue.PushPickupNotification(master, pickup.pickupIndex);
        }
    }
}
