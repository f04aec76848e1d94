// Stand-in for RoR2 (absent here): DevotionInventoryController, a player's shared Devotion inventory that its lemurians copy and evolve with.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class DevotionInventoryController : NetworkBehaviour
    {
        private static readonly List<DevotionInventoryController> instanceList = new List<DevotionInventoryController>();
        public CharacterMaster SummonerMaster;
        public Inventory _devotionMinionInventory;

        private void Awake() => _devotionMinionInventory = GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>();
        private void OnEnable() => instanceList.Add(this);
        private void OnDisable() => instanceList.Remove(this);

        public static DevotionInventoryController GetOrCreateDevotionInventoryController(Interactor summoner)
        {
            CharacterBody body = summoner ? summoner.GetComponent<CharacterBody>() : null;
            CharacterMaster master = body ? body.master : null;
            foreach (DevotionInventoryController controller in instanceList)
                if (controller.SummonerMaster == master) return controller;
            var created = new GameObject("DevotionMinionInventory").AddComponent<DevotionInventoryController>();
            created.SummonerMaster = master;
            return created;
        }

        public void GiveItem(ItemIndex itemIndex, int count = 1) => _devotionMinionInventory.GiveItemPermanent(itemIndex, count);

        public void UpdateAllMinions(bool shouldEvolve)
        {
            foreach (CharacterMaster master in new List<CharacterMaster>(CharacterMaster.readOnlyInstancesList))
            {
                DevotedLemurianController lemurian = master ? master.GetComponent<DevotedLemurianController>() : null;
                if (lemurian && lemurian._devotionInventoryController == this) UpdateMinionInventory(lemurian, shouldEvolve);
            }
        }

        public void UpdateMinionInventory(DevotedLemurianController devotedLemurianController, bool shouldEvolve)
            => On.RoR2.DevotionInventoryController.Chain_UpdateMinionInventory((s, d, e) => s.UpdateMinionInventoryBody(d, e))(this, devotedLemurianController, shouldEvolve);

        private void UpdateMinionInventoryBody(DevotedLemurianController devotedLemurianController, bool shouldEvolve)
        {
            Inventory minionInventory = devotedLemurianController ? devotedLemurianController.LemurianInventory : null;
            if (!minionInventory) return;
            if (shouldEvolve) devotedLemurianController.DevotedEvolutionLevel++;
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var item = (ItemIndex)i;
                int missing = _devotionMinionInventory.GetItemCountPermanent(item) - minionInventory.GetItemCountPermanent(item);
                if (missing > 0) minionInventory.GiveItemPermanent(item, missing);
            }
        }
    }
}
