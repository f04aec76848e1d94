// Stand-in for RoR2 (absent here): DroneScrapperController, which lists the user's drones in its picker and scraps the chosen one into its tier's scrap.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class DroneScrapperController : NetworkBehaviour
    {
        public static event Action<ItemTier, Interactor> OnDroneScrapped;

        public DroneScrapperPickerController pickupPickerController;
        public EntityStateMachine esm;
        public Interactor interactor;
        public ItemTier lastScrappedTier = ItemTier.NoTier;
        public int lastScrapDropCount;

        private void Awake()
        {
            pickupPickerController = GetComponent<DroneScrapperPickerController>();
            esm = GetComponent<EntityStateMachine>();
            if (pickupPickerController) pickupPickerController.onOptionChosen += option => BeginScrapping(option.networkID, option.droneIndex);
        }

        public void AssignDronesFromInteractor(Interactor activator)
            => On.RoR2.DroneScrapperController.Chain_AssignDronesFromInteractor((s, a) => s.AssignDronesFromInteractorBody(a))(this, activator);

        private void AssignDronesFromInteractorBody(Interactor activator)
        {
            interactor = activator;
            CharacterBody activatorBody = activator ? activator.GetComponent<CharacterBody>() : null;
            CharacterMaster owner = activatorBody ? activatorBody.master : null;
            var options = new List<DroneScrapperPickerController.Option>();
            if (owner)
            {
                foreach (CharacterMaster minion in CharacterMaster.readOnlyInstancesList)
                {
                    if (!minion || !minion.minionOwnership || minion.minionOwnership.ownerMaster != owner) continue;
                    CharacterBody body = minion.GetBody();
                    DroneIndex droneIndex = body ? DroneCatalog.GetDroneIndexFromBodyIndex(body.bodyIndex) : DroneIndex.None;
                    DroneDef def = DroneCatalog.GetDroneDef(droneIndex);
                    if (!def || !def.canScrap) continue;
                    options.Add(new DroneScrapperPickerController.Option { networkID = body.netId, droneIndex = droneIndex });
                }
            }
            if (pickupPickerController) pickupPickerController.SetOptionsServer(options.ToArray());
        }

        public void BeginScrapping(NetworkInstanceId id, DroneIndex droneIndex)
            => On.RoR2.DroneScrapperController.Chain_BeginScrapping((s, i, d) => s.BeginScrappingBody(i, d))(this, id, droneIndex);

        private void BeginScrappingBody(NetworkInstanceId id, DroneIndex droneIndex)
        {
            GameObject picked = NetworkServer.FindLocalObject(id);
            if (!picked) return;
            CharacterBody body = picked.GetComponent<CharacterBody>();
            CharacterMaster master = body ? body.master : picked.GetComponent<CharacterMaster>();
            int upgrades = 0;
            foreach (DroneScrapperPickerController.Option option in pickupPickerController ? pickupPickerController.options : Array.Empty<DroneScrapperPickerController.Option>())
                if (option.networkID == id) upgrades = option.droneUpgradeCount;
            lastScrappedTier = DroneCatalog.GetDroneDef(droneIndex)?.tier ?? ItemTier.NoTier;
            lastScrapDropCount = DroneUpgradeUtils.GetDroneCountFromUpgradeCount(upgrades);
            CreateDroneTakenOrb(body ? body.corePosition : picked.transform.position, gameObject, droneIndex);
            if (master) NetworkServer.Destroy(master.gameObject);
            if (body) NetworkServer.Destroy(body.gameObject);
            if (esm) esm.SetNextState(new EntityStates.DroneScrapper.WaitToBeginScrappingDrone());
            OnDroneScrapped?.Invoke(lastScrappedTier, interactor);
        }

        public static void CreateDroneTakenOrb(Vector3 origin, GameObject target, DroneIndex droneIndex)
        {
            if (!target) return;
            Orbs.OrbManager.instance.AddOrb(new Orbs.StandInTravelOrb { origin = origin, targetTransform = target.transform, duration = 0.5f });
        }
    }
}
