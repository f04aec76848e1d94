using System.Collections.Generic;
using BepInEx.Bootstrap;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;

namespace PhainonMod.Hooks
{
    // While the borrowed kit is active, Khaslana's summons are refused at MasterSummon.Perform on the server, and the
    // interaction menus that would produce one are switched off for him. With the Store Minions setting on, the drone
    // vendor, the summoning purchases and the Devotion egg run their summon through RunLateSummon instead, and what
    // they make is queued for storing.

    internal static class SummonHooks
    {
        /// <summary>
        /// In unscaled seconds, so pausing or slowing the game does not stretch or shrink the gap
        /// between blocked-summon log lines.
        /// </summary>
        private const float LogInterval = 30f;
        /// <summary>
        /// Keyed by "netId/prefab name". Entries are never removed, so there is one per master and
        /// prefab ever blocked.
        /// </summary>
        private static readonly Dictionary<string, float> lastLogged = new();

        // RunLateSummon state, used only under the Store Minions setting: the owner whose summon OnPerform lets
        // through, and the list that collects what it made.
        private static CharacterMaster lateSummonOwner;
        /// <summary>
        /// Null outside RunLateSummon, which is why OnPerform checks it before adding.
        /// </summary>
        private static List<CharacterMaster> lateSummoned;
        /// <summary>
        /// Each flag is set only after its hook is added. The interactability checks require them,
        /// so a purchase is never offered to Khaslana when its summon could not be stored.
        /// </summary>
        private static bool performHookInstalled, dispatchHookInstalled, purchaseHookInstalled;

        internal static void Init()
        {
            // The gate itself: these hooks do nothing while the config is off (Enabled).
            On.RoR2.MasterSummon.Perform += OnPerform;
            performHookInstalled = true;

            // Switch off the menus that would summon for Khaslana (see OnPurchaseGetInteractability and
            // OnPickerGetInteractability), and route the drone vendor and the Lemurian egg through RunLateSummon.
            On.RoR2.PurchaseInteraction.GetInteractability += OnPurchaseGetInteractability;
            On.RoR2.PickupPickerController.GetInteractability += OnPickerGetInteractability;
            On.RoR2.GenericPickupController.BodyHasPickupPermission += OnBodyHasPickupPermission;
            On.RoR2.DroneVendorTerminalBehavior.DispatchDrone += OnDispatchDrone;
            dispatchHookInstalled = true;
            On.RoR2.CharacterAI.LemurianEggController.SummonLemurian += OnSummonLemurian;
        }

        // Installed separately; summoning purchases are available to Khaslana only once it is in (see StorablePurchase).
        internal static void InitPurchaseHook()
        {
            On.RoR2.SummonMasterBehavior.OpenSummonReturnMaster += OnOpenSummonReturnMaster;
            purchaseHookInstalled = true;
        }

        /// <summary>
        /// Read on every call, so changing the setting takes effect without reinstalling the hooks.
        /// </summary>
        private static bool Enabled => Config.khaslanaBlockSummons.Value;

        private static bool IsKhaslanaBody(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body && PhainonContent.IsKhaslanaActive(body.master);
        }

        // Refuses Khaslana's summons on the server with a null result, except the one RunLateSummon is running.
        private static CharacterMaster OnPerform(On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            // The gate applies only on the server. Clients, the gate being off, or a null summon
            // go straight to vanilla.
            if (NetworkServer.active && Enabled && self != null)
            {
                CharacterMaster khaslana = KhaslanaLeader(self);
                if (khaslana)
                {
                    // Only the summon RunLateSummon is collecting for passes through, and its result is recorded for
                    // the store-later queue while it is still going.
                    if (khaslana == lateSummonOwner)
                    {
                        // lateSummonOwner stays set while orig runs, so a nested summon for the
                        // same owner is also let through and recorded.
                        CharacterMaster made = orig.Invoke(self);
                        if (made && lateSummoned != null) lateSummoned.Add(made);
                        return made;
                    }
                    // A missing prefab is logged as "null prefab", which shares one throttle key
                    // per master.
                    LogBlocked(khaslana, self.masterPrefab ? self.masterPrefab.name : "null prefab");
                    return null;
                }
            }
            return orig.Invoke(self);
        }

        // The summoning master when Khaslana is the one summoning, else null.
        private static CharacterMaster KhaslanaLeader(MasterSummon summon)
        {
            CharacterBody summoner = summon.summonerBodyObject ? summon.summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster leader = summoner ? summoner.master : null;
            if (!leader) return null;

            // Not vanilla usage, but keep a minion's own summons blocked too if one ever summons something.
            if (summon.propogateMinionOwnership && leader.minionOwnership && leader.minionOwnership.ownerMaster)
                leader = leader.minionOwnership.ownerMaster;
            // Checked after any redirect to the owner, so the Khaslana test is made on the master
            // that owns the summon.
            if (!PhainonContent.IsKhaslanaActive(leader)) return null;

            // A summon for another team is not Khaslana's. Null override is the vanilla default (the summoner's
            // current team).
            TeamIndex? teamOverride = summon.teamIndexOverride;
            // With no override, the team comes from the summoner's object. For example, an
            // override to another team makes the summon not Khaslana's.
            TeamIndex team = teamOverride ?? TeamComponent.GetObjectTeam(summon.summonerBodyObject);
            // A mismatch returns null, so OnPerform runs the summon unchanged.
            if (team != leader.teamIndex) return null;

            return leader;
        }

        // Per master and minion prefab, at most once per LogInterval.
        private static void LogBlocked(CharacterMaster master, string prefab)
        {
            string key = $"{master.netId.Value}/{prefab}";
            // For example, a line logged at 100 s suppresses the same key until 130 s.
            if (lastLogged.TryGetValue(key, out float last) && Time.unscaledTime - last < LogInterval) return;
            lastLogged[key] = Time.unscaledTime;
            Log.Info($"{master.name}: summon of {prefab} blocked (Khaslana).");
        }

        // Purchases that would summon for Khaslana are available to him only when their summons can be stored.
        private static Interactability OnPurchaseGetInteractability(On.RoR2.PurchaseInteraction.orig_GetInteractability orig, PurchaseInteraction self, Interactor activator)
        {
            Interactability result = orig(self, activator);
            // Only a vanilla Available result is narrowed. Anything vanilla already refused is
            // returned as it is.
            if (result != Interactability.Available || !Enabled || !activator || !IsKhaslanaBody(activator.gameObject)) return result;

            SummonMasterBehavior summonBehavior = self.GetComponent<SummonMasterBehavior>();
            // Checked before the drone vendor, so a purchase with a SummonMasterBehavior follows
            // the StorablePurchase rule alone.
            if (summonBehavior)
                return StorablePurchase(summonBehavior) ? result : Interactability.ConditionsNotMet;

            // The drone vendor's drone is stored only with both patches in.
            if (self.GetComponent<DroneVendorTerminalBehavior>())
                return Config.khaslanaStoreMinions.Value && performHookInstalled && dispatchHookInstalled
                    ? result : Interactability.ConditionsNotMet;
            return result;
        }

        // A purchase's summon is stored per the Store Minions setting when both hooks that storing needs are in, it has
        // a master prefab, and that master does not self-terminate on a timer.
        private static bool StorablePurchase(SummonMasterBehavior summon)
        {
            // A master prefab carrying MasterSuicideOnTimer leaves the purchase unavailable to
            // Khaslana even with Store Minions on.
            return Config.khaslanaStoreMinions.Value && performHookInstalled && purchaseHookInstalled
                && summon.masterPrefab && !summon.masterPrefab.GetComponent<MasterSuicideOnTimer>();
        }

        // The Lemurian egg and the drone assembly station would summon for Khaslana: switch them off for him.
        private static Interactability OnPickerGetInteractability(On.RoR2.PickupPickerController.orig_GetInteractability orig, PickupPickerController self, Interactor activator)
        {
            Interactability result = orig(self, activator);
            if (result == Interactability.Available
                && Enabled && activator && IsKhaslanaBody(activator.gameObject)
                && (self.GetComponent<LemurianEggController>()
                    || self.GetComponent<DroneAssemblyStation>()))
            {
                return Interactability.ConditionsNotMet;
            }
            return result;
        }

        // Khaslana cannot pick up drone pickups while the gate is on.
        private static bool OnBodyHasPickupPermission(On.RoR2.GenericPickupController.orig_BodyHasPickupPermission orig, CharacterBody body, UniquePickup pickupState)
        {
            // orig is ANDed in, so Khaslana can only lose pickup permission here, never gain it.
            return orig(body, pickupState)
                && !(Enabled && body && PhainonContent.IsKhaslanaActive(body.master) && IsDronePickup(pickupState.pickupIndex));
        }

        private static bool IsDronePickup(PickupIndex index)
        {
            PickupDef pickupDef = PickupCatalog.GetPickupDef(index);
            // A drone pickup is either a pickup def with a drone index or a misc pickup whose def
            // is a DronePickupDef.
            return pickupDef != null && (pickupDef.droneIndex != DroneIndex.None
                || MiscPickupCatalog.GetMiscDef(pickupDef.miscPickupIndex) is DronePickupDef);
        }

        // For Khaslana the drone vendor dispatches only with Store Minions on, with the drones it spawns queued for
        // storing; otherwise the dispatch is skipped with a log line.
        private static void OnDispatchDrone(On.RoR2.DroneVendorTerminalBehavior.orig_DispatchDrone orig, DroneVendorTerminalBehavior self, Interactor interactor)
        {
            // Null off the server, with the gate off, or with no interactor. In each of those
            // cases vanilla dispatches.
            CharacterMaster khaslana = NetworkServer.active && Enabled && interactor ? KhaslanaMaster(interactor.gameObject) : null;
            if (!khaslana)
            {
                orig(self, interactor);
                return;
            }

            // Store Minions is tested after the Khaslana check, so with the gate on and storing
            // off the dispatch is dropped rather than handed to vanilla.
            if (!Config.khaslanaStoreMinions.Value)
            {
                // Returning without orig means no drone is dispatched for this activation.
                Log.Info($"{interactor.name}: drone vendor dispatch skipped (Khaslana with Store Minions off: the drone could not be stored; it was paid for before the transformation or before the setting changed).");
                return;
            }

            RunLateSummon(khaslana, () => orig(self, interactor), "drone vendor drone");
        }

        // Summoning purchases made by Khaslana with Store Minions on run through RunLateSummon, so their masters are
        // queued for storing.
        private static CharacterMaster OnOpenSummonReturnMaster(On.RoR2.SummonMasterBehavior.orig_OpenSummonReturnMaster orig, SummonMasterBehavior self, Interactor activator)
        {
            CharacterMaster khaslana = NetworkServer.active && Enabled && Config.khaslanaStoreMinions.Value
                && activator ? KhaslanaMaster(activator.gameObject) : null;
            if (!khaslana) return orig(self, activator);

            // Set inside the lambda. If orig throws, the exception propagates after RunLateSummon
            // queues what was made.
            CharacterMaster summoned = null;
            // "(Clone)" is removed so the log names the object as its prefab is named.
            string reason = self ? self.name.Replace("(Clone)", string.Empty) + " purchase" : "purchase";
            RunLateSummon(khaslana, () => { summoned = orig(self, activator); }, reason);
            return summoned;
        }

        // The Devotion egg's lemurian, summoned for Khaslana with Store Minions on, is queued for storing.
        private static void OnSummonLemurian(On.RoR2.CharacterAI.LemurianEggController.orig_SummonLemurian orig, LemurianEggController self, PickupIndex pickupIndex)
        {
            CharacterMaster khaslana = NetworkServer.active && Enabled && Config.khaslanaStoreMinions.Value
                && self && self.interactor ? KhaslanaMaster(self.interactor.gameObject) : null;
            if (!khaslana)
            {
                orig(self, pickupIndex);
                return;
            }
            RunLateSummon(khaslana, () => orig(self, pickupIndex), "Devotion lemurian");
        }

        // Runs a vanilla summon on the server with Khaslana as the owner OnPerform lets through, then queues what it
        // made for storing. Reentrant: the prior state is restored afterwards.
        private static void RunLateSummon(CharacterMaster owner, System.Action summon, string source)
        {
            // The prior owner and list are saved so a nested RunLateSummon hands control back to
            // the outer one intact.
            CharacterMaster priorOwner = lateSummonOwner;
            List<CharacterMaster> priorSummoned = lateSummoned;
            var summoned = new List<CharacterMaster>();
            lateSummonOwner = owner;
            lateSummoned = summoned;
            // Starts true and is cleared only when summon returns, so the finally block can tell a
            // throw apart from success.
            bool threw = true;
            try
            {
                summon();
                threw = false;
            }
            finally
            {
                // Restored before queueing, and on a throw as well, so the outer state is never
                // left pointing at this run.
                lateSummonOwner = priorOwner;
                lateSummoned = priorSummoned;
                // Masters made before an exception are still queued. The exception itself carries
                // on after this.
                QueueLateSummons(owner, summoned, source, threw);
            }
        }

        private static void QueueLateSummons(CharacterMaster owner, List<CharacterMaster> summoned, string source, bool threw)
        {
            // Caught here because this runs inside a finally block, and an escaping exception
            // would replace the summon's own.
            try
            {
                int count = 0;
                foreach (CharacterMaster master in summoned)
                    if (master) { MinionStash.QueueLateSummon(owner, master, source); count++; }
                if (threw)
                    Log.Warning($"{owner.name}: {source} for Khaslana threw after making {count} minion(s); " +
                        "queued for storing anyway.");
                else if (count == 0)
                    Log.Info($"{owner.name}: {source} for Khaslana: its summon made no minion (nothing to store).");
            }
            catch (System.Exception ex)
            {
                Log.Error($"{owner.name}: queueing {source} for storing threw: {ex}");
            }
        }

        // The master of a body whose Khaslana form is active, or null for anyone else.
        private static CharacterMaster KhaslanaMaster(GameObject bodyObject)
        {
            CharacterBody summoner = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return summoner && PhainonContent.IsKhaslanaActive(summoner.master) ? summoner.master : null;
        }

    }
}
