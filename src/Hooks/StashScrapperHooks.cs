using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using static On.RoR2.DroneScrapperController;

namespace PhainonMod.Hooks
{
    // Drones put into Phainon's stash have no body, so the drone scrapper does not list them.
    // Stored minions are added to the scrapper's picker as options, and a pick of a stored
    // minion destroys it and starts the scrapper as a body scrap would, with the effects
    // placed at Phainon's body.
    internal static class StashScrapperHooks
    {
        private static FieldInfo droneScrappedField;

        internal static void Init()
        {
            // Read by reflection so the scrapper's static scrapped event can be raised for a
            // stored scrap. If the field is not found it stays null, and that event is simply not
            // raised.
            droneScrappedField = typeof(DroneScrapperController).GetField("OnDroneScrapped", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            On.RoR2.DroneScrapperController.AssignDronesFromInteractor += OnAssignDronesFromInteractor;
            On.RoR2.DroneScrapperController.BeginScrapping += OnBeginScrapping;
        }

        private static void OnAssignDronesFromInteractor(orig_AssignDronesFromInteractor orig, DroneScrapperController self, Interactor activator)
        {
            // The original runs first, so the picker already holds the drones found by body.
            // Stored minions are appended to that list, not swapped in for it.
            orig(self, activator);

            // Options are set through SetOptionsServer, so only the server adds stored minions.
            if (!NetworkServer.active || !self || !self.pickupPickerController || !activator) return;

            CharacterBody activatorBody = activator.GetComponent<CharacterBody>();
            CharacterMaster master = activatorBody ? activatorBody.master : null;
            PhainonMasterData data = master ? PhainonMasterState.GetData(master) : null;
            if (!data || data.stashedMinions.Count == 0) return;

            // Every stored minion of the activator that may be scrapped is offered alongside
            // the drones the scrapper already found.
            List<DroneScrapperPickerController.Option> options = new List<DroneScrapperPickerController.Option>(self.pickupPickerController.options);
            int added = 0;
            foreach (CharacterMaster minion in data.stashedMinions)
            {
                if (!StoredOption(minion, master, out DroneScrapperPickerController.Option option)) continue;
                options.Add(option);
                added++;
            }

            // Options are replaced only when something was added. An activator with nothing
            // scrappable in the stash keeps the original list untouched.
            if (added > 0) self.pickupPickerController.SetOptionsServer(options.ToArray());
        }

        // A bodiless stored minion of this owner that can be scrapped, as a picker option.
        private static bool StoredOption(CharacterMaster minion, CharacterMaster owner, out DroneScrapperPickerController.Option option)
        {
            option = DroneScrapperPickerController.Option.Empty;
            // A minion with a body is already listed by the scrapper through that body, so
            // offering it here too would list it twice.
            if (!minion || minion.hasBody) return false;

            StashedMinion mark = minion.GetComponent<StashedMinion>();
            if (!mark || mark.owner != owner || MinionStash.IsTemporary(minion) || MinionStash.HoldsRearmedSlot(mark)) return false;

            int upgradeCount = 0;
            Inventory inventory = minion.inventory;
            if (inventory)
            {
                // The upgrade count decides isCarryingItems here and the scrap count in
                // ScrapStored.
                upgradeCount = inventory.GetItemCountEffective(DLC3Content.Items.DroneUpgradeHidden);
                // Gummy clones are never offered.
                if (inventory.GetItemCountEffective(DLC1Content.Items.GummyCloneIdentifier) > 0) return false;
            }

            DroneIndex droneIndex = minion.bodyPrefab ? DroneCatalog.GetDroneIndexFromBodyIndex(BodyCatalog.FindBodyIndex(minion.bodyPrefab)) : DroneIndex.None;
            DroneDef droneDef = DroneCatalog.GetDroneDef(droneIndex);
            if (!droneDef || !droneDef.canScrap) return false;

            option = new DroneScrapperPickerController.Option
            {
                networkID = minion.netId,
                isCarryingItems = upgradeCount > 0,
                droneIndex = droneIndex,
                droneUpgradeCount = upgradeCount,
            };
            return true;
        }

        private static void OnBeginScrapping(orig_BeginScrapping orig, DroneScrapperController self, NetworkInstanceId id, DroneIndex droneIndex)
        {
            GameObject picked = NetworkServer.active && self ? NetworkServer.FindLocalObject(id) : null;
            // A body id, or an id that no longer resolves, leaves minionMaster null. Such picks
            // are handled just below and mostly passed to the original.
            CharacterMaster minionMaster = picked && !picked.GetComponent<CharacterBody>() ? picked.GetComponent<CharacterMaster>() : null;
            if (!minionMaster)
            {
                // A repeated choice whose drone is already gone while the scrapper is about
                // to begin scrapping is ignored.
                if (!picked && NetworkServer.active && self && self.esm && self.esm.nextState is EntityStates.DroneScrapper.WaitToBeginScrappingDrone)
                {
                    Log.Info("Drone scrapper choice repeated for a drone already scrapped this frame; ignored.");
                    // Returning skips the original, which would get an id that no longer resolves
                    // while the earlier pick's state is already queued.
                    return;
                }

                orig(self, id, droneIndex);
                return;
            }

            CharacterBody minionBody = minionMaster.GetBody();
            if (minionBody)
            {
                // The minion has a body again: scrap it through its body.
                Log.Info($"{minionMaster.name}: picked at the drone scrapper while stored, but it has a body again (the form ended with the picker open); scrapping it through its body.");
                // The option carried the master's id. The original is given the body's id instead,
                // the kind of id the scrapper lists itself.
                orig(self, minionBody.netId, droneIndex);
                return;
            }

            StashedMinion mark = minionMaster.GetComponent<StashedMinion>();
            if (!mark)
            {
                // A minion the stash does not hold is handled by the original like any other pick.
                orig(self, id, droneIndex);
                return;
            }

            ScrapStored(self, minionMaster, mark);
        }

        // A picked minion the stash is holding: destroy it and start the scrapper as a body
        // scrap would, with the effects at Phainon's body.
        private static void ScrapStored(DroneScrapperController self, CharacterMaster minion, StashedMinion mark)
        {
            CharacterMaster master = mark.owner;
            CharacterMaster user = User(self);
            PhainonMasterData data = master ? PhainonMasterState.GetData(master) : null;
            // Everything is checked again because the stash may have changed while the picker was
            // open. A known user other than the owner is refused, but a null user is not.
            if (!self.esm || !master || !data || (user && user != master) || !StoredOption(minion, master, out DroneScrapperPickerController.Option option))
            {
                // Refused: the minion stays stored and the scrapper returns to its main state.
                Log.Warning($"{minion.name}: the drone scrapper refused this stored drone (owner {(master ? master.name : "none")}, user {(user ? user.name : "none")}, state machine {(self.esm ? "ok" : "missing")}); it stays stored.");
                if (self.esm) self.esm.SetNextStateToMain();
                return;
            }

            // Removing it first makes a repeated choice for the same minion a no-op.
            if (!data.stashedMinions.Remove(minion))
            {
                Log.Info($"{minion.name}: drone scrapper choice repeated for a drone already scrapped; ignored.");
                return;
            }

            // These are read before Destroy below, since Describe reads the minion. A missing
            // drone def gives NoTier.
            string describe = MinionStash.Describe(minion);
            ItemTier tier = DroneCatalog.GetDroneDef(option.droneIndex)?.tier ?? ItemTier.NoTier;
            int droneCount = DroneUpgradeUtils.GetDroneCountFromUpgradeCount(option.droneUpgradeCount);

            NetworkServer.Destroy(minion.gameObject);
            // SetNextState only queues the state, so lastScrappedTier and lastScrapDropCount, set
            // just after, are in place when it begins. The queued state is also what
            // OnBeginScrapping checks to ignore a repeated pick.
            self.esm.SetNextState(new EntityStates.DroneScrapper.WaitToBeginScrappingDrone());
            self.lastScrappedTier = tier;
            self.lastScrapDropCount = droneCount;
            Log.Info($"{master.name}: scrapped stored {describe} at the drone scrapper ({tier}, upgrades {option.droneUpgradeCount}: {droneCount} scrap); {data.stashedMinions.Count} still stored.");

            try
            {
                CharacterBody body = master.GetBody();
                // Without a body, the effects fall back to the scrapper's own position.
                Vector3 corePosition = body ? body.corePosition : self.transform.position;
                // Scrap flash at Phainon's body.
                if (body) MinionStash.Flash(body.gameObject, corePosition);

                // The minion has no body, so the orb starts from Phainon's body (or the scrapper).
                DroneScrapperController.CreateDroneTakenOrb(corePosition, self.gameObject, option.droneIndex);
            }
            catch (Exception ex)
            {
                // The scrap already went through; failing effects must not skip the scrapped
                // event below.
                Log.Error($"{master.name}: the stored drone's scrap effects threw (the scrap itself went through): {ex}");
            }

            // Raise the scrapper's own scrapped event, as a body scrap would.
            try
            {
                (droneScrappedField?.GetValue(null) as Action<ItemTier, Interactor>)?.Invoke(tier, self.interactor);
            }
            catch (Exception ex)
            {
                // A throwing subscriber is only logged, since the scrap has already happened. The
                // event is raised only when the field was found and has subscribers.
                Log.Error($"DroneScrapperController.OnDroneScrapped subscriber threw for a stored drone: {ex}");
            }
        }

        // The picker's current participant, else the interactor's master.
        private static CharacterMaster User(DroneScrapperController self)
        {
            // A null result from both sources means no user, which ScrapStored does not refuse.
            CharacterMaster user = self.pickupPickerController && self.pickupPickerController.networkUIPromptController ? self.pickupPickerController.networkUIPromptController.currentParticipantMaster : null;
            if (user) return user;

            CharacterBody interactor = self.interactor ? self.interactor.GetComponent<CharacterBody>() : null;
            return interactor ? interactor.master : null;
        }
    }
}
