// Stand-in for RoR2 (absent here): LemurianEggController, the Devotion egg: offered an item, it hatches a lemurian devoted to the offering player.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.CharacterAI
{
    public partial class LemurianEggController : NetworkBehaviour
    {
        public GameObject masterPrefab;
        public Interactor interactor;
        public CharacterMaster hatched;

        public void AssignPotentialInteractor(Interactor potentialInteractor) => interactor = potentialInteractor;

        public void OfferItem(int intPickupIndex)
        {
            var pickupIndex = new PickupIndex(intPickupIndex);
            PickupDef def = PickupCatalog.GetPickupDef(pickupIndex);
            CharacterBody body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            if (def == null || def.itemIndex == ItemIndex.None || !body || !body.inventory || body.inventory.GetItemCountPermanent(def.itemIndex) <= 0) return;
            body.inventory.RemoveItemPermanent(def.itemIndex, 1);
            SummonLemurian(pickupIndex);
        }

        public void SummonLemurian(PickupIndex pickupIndex)
            => On.RoR2.CharacterAI.LemurianEggController.Chain_SummonLemurian((s, p) => s.SummonLemurianBody(p))(this, pickupIndex);

        private void SummonLemurianBody(PickupIndex pickupIndex)
        {
            GameObject prefab = masterPrefab ? masterPrefab : MasterCatalog.FindMasterPrefab("DevotedLemurianMaster");
            if (!prefab || !interactor) return;
            DevotionInventoryController devotion = DevotionInventoryController.GetOrCreateDevotionInventoryController(interactor);
            PickupDef def = PickupCatalog.GetPickupDef(pickupIndex);
            hatched = new MasterSummon
            {
                masterPrefab = prefab,
                position = transform.position + Vector3.up,
                rotation = transform.rotation,
                summonerBodyObject = interactor.gameObject,
                ignoreTeamMemberLimit = true,
                useAmbientLevel = true,
                preSpawnSetupCallback = master =>
                {
                    DevotedLemurianController devoted = master.GetComponent<DevotedLemurianController>() ?? master.gameObject.AddComponent<DevotedLemurianController>();
                    devoted._devotionInventoryController = devotion;
                }
            }.Perform();
            if (def != null && def.itemIndex != ItemIndex.None) devotion.GiveItem(def.itemIndex);
            if (hatched) devotion.UpdateMinionInventory(hatched.GetComponent<DevotedLemurianController>(), false);
            if (hatched) Destroy(gameObject);
        }
    }
}
