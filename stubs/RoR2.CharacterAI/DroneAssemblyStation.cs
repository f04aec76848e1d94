// Stand-in for RoR2 (absent here): DroneAssemblyStation, a station that, offered an item, assembles a drone for the offering player.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.CharacterAI
{
    public partial class DroneAssemblyStation : NetworkBehaviour
    {
        public DroneIndex droneIndex = DroneIndex.None;
        public Interactor interactor;

        public CharacterMaster OfferItem(int intPickupIndex)
        {
            PickupDef pickupDef = PickupCatalog.GetPickupDef(new PickupIndex(intPickupIndex));
            CharacterBody body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            DroneDef def = DroneCatalog.GetDroneDef(droneIndex);
            if (pickupDef == null || pickupDef.itemIndex == ItemIndex.None || !body || !body.inventory || !def || !def.masterPrefab) return null;
            if (body.inventory.GetItemCountPermanent(pickupDef.itemIndex) <= 0) return null;
            body.inventory.RemoveItemPermanent(pickupDef.itemIndex, 1);
            return new MasterSummon
            {
                masterPrefab = def.masterPrefab,
                position = transform.position + Vector3.up,
                rotation = transform.rotation,
                summonerBodyObject = body.gameObject,
                ignoreTeamMemberLimit = true
            }.Perform();
        }
    }
}
