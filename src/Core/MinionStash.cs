using System;
using System.Collections.Generic;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Items;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace PhainonMod.Core
{
    //Khaslana: every summon he already owns is put away instead of coexisting with him, and restored when the form ends while
    //the host still lives. Temporary summons, and everything when Store Minions is off, are killed instead.
    internal static class MinionStash
    {
        /// <summary>
        /// Seconds of unscaled time between two logged refusals for the same stored minion.
        /// </summary>
        private const float BlockLogInterval = 30f;
        private const DeployableSlot PartsSlot = DeployableSlot.DroneWeaponsDrone;
        private const DeployableSlot DynamiteSlot = (DeployableSlot)31;
        /// <summary>
        /// Shared by all owners and keyed by minion; holds the fixed time of the last queueing, so
        /// a requeue restarts the wait.
        /// </summary>
        private static readonly Dictionary<CharacterMaster, float> lateQueuedAt = new Dictionary<CharacterMaster, float>();

        //the drone parts and dynamite drones are re-armed by their items rather than restored with the stash
        private static readonly DeployableSlot[] RearmedSlots = new DeployableSlot[] { PartsSlot, DynamiteSlot };

        /// <summary>
        /// True when its body held a slot whose item puts a drone back by itself at the form's end.
        /// </summary>
        internal static bool HoldsRearmedSlot(StashedMinion mark)
        {
            if (!mark) return false;
            foreach (DeployableSlot slot in RearmedSlots)
            {
                if (mark.bodySlots.Contains(slot)) return true;
            }
            return false;
        }

        internal static void InitHooks()
        {
            On.RoR2.CharacterMaster.Respawn_Vector3_Quaternion_bool += OnRespawn;
        }

        internal static void InitDevotionHook()
        {
            On.RoR2.DevotionInventoryController.UpdateMinionInventory += OnUpdateMinionInventory;
        }

        internal static bool IsStored(CharacterMaster master)
        {
            // True only while the mark is on it; Reattach and the restore remove the mark at once.
            return master && master.GetComponent<StashedMinion>();
        }

        //Devotion's evolution pass would bring back a stored lemurian that has no body: it is skipped instead, keeping its level and items
        private static void OnUpdateMinionInventory(On.RoR2.DevotionInventoryController.orig_UpdateMinionInventory orig, DevotionInventoryController self, DevotedLemurianController devotedLemurianController, bool shouldEvolve)
        {
            // Without evolution the original runs as is; only an evolving, bodyless, marked minion
            // is skipped.
            CharacterMaster minion = shouldEvolve && devotedLemurianController ? devotedLemurianController.GetComponent<CharacterMaster>() : null;
            if (minion && !minion.GetBody() && IsStored(minion))
            {
                CharacterMaster host = self ? self.SummonerMaster : null;
                Log.Info(minion.name + ": Devotion evolution skipped while stored (owner " + (host ? host.name : "none") + "); "
                    + $"it keeps evolution level {devotedLemurianController.DevotedEvolutionLevel} and its items.");
                return;
            }
            orig(self, devotedLemurianController, shouldEvolve);
        }

        //Called on the server once the intermission is up, with the host and his summons both still at hand
        internal static void OnTransform(CharacterMaster owner)
        {
            if (!NetworkServer.active || !owner) return;

            List<CharacterMaster> minions = Minions(owner);
            if (minions.Count == 0) return;

            //Store Minions off: everything is killed, without any of the stash machinery a restore would need
            PhainonMasterData data = PhainonMasterState.EnsureData(owner);
            // Storing also needs his data, since the stash list lives there.
            bool store = Config.khaslanaStoreMinions.Value && data;

            List<string> stored = new List<string>();
            List<string> killed = new List<string>();
            List<string> left = new List<string>();
            HashSet<CombatSquad> touchedSquads = new HashSet<CombatSquad>();

            foreach (CharacterMaster minion in minions)
            {
                if (!minion) continue;
                CharacterBody body = minion.GetBody();

                //off, or a temporary: killed -- a temporary stored would never run out
                if (!store || IsTemporary(minion))
                {
                    killed.Add(Describe(minion));
                    minion.TrueKill();
                    continue;
                }
                //already dead or dying: left as it is
                if (body ? !body.healthComponent || !body.healthComponent.alive : minion.lostBodyToDeath)
                {
                    left.Add(Describe(minion));
                    continue;
                }
                // Store takes it out of its squads; the defeat check waits until every minion is
                // done.
                Store(owner, minion, touchedSquads);
                data.stashedMinions.Add(minion);
                stored.Add(Describe(minion));
            }

            //a squad whose last member was put away ends like any other emptied squad
            foreach (CombatSquad squad in touchedSquads)
            {
                if (squad) squad.TriggerDefeatIfEmptyServer();
            }

            Log.Info(owner.name + ": transformation stored " + Join(stored) + "; killed " + Join(killed)
                + (left.Count > 0 ? "; left dying " + Join(left) : "") + ".");
        }

        //An arrival that lands while he is Khaslana: stored on the next tick
        internal static void QueueLateSummon(CharacterMaster owner, CharacterMaster minion, string source)
        {
            PhainonMasterData data = PhainonMasterState.EnsureData(owner);
            if (!data || !minion) return;

            // Listed once, however often it is queued.
            if (!data.lateSummons.Contains(minion)) data.lateSummons.Add(minion);
            lateQueuedAt[minion] = Time.fixedTime;
            Log.Info(owner.name + ": " + source + " arrived while he is Khaslana (" + Describe(minion) + "); storing it next tick.");
        }

        //Stores the queued arrivals once they have had a tick to settle, while he still holds the form
        internal static void StoreLateSummons(CharacterMaster owner, PhainonMasterData data)
        {
            List<CharacterMaster> ready = new List<CharacterMaster>();
            List<CharacterMaster> waiting = new List<CharacterMaster>();
            foreach (CharacterMaster minion in data.lateSummons)
            {
                //queued this very tick: it waits for the next
                if (minion && lateQueuedAt.TryGetValue(minion, out float queuedAt) && queuedAt >= Time.fixedTime)
                {
                    waiting.Add(minion);
                    continue;
                }

                ready.Add(minion);
                if (minion) lateQueuedAt.Remove(minion);
            }

            // The queue keeps only the waiting entries. Ready ones leave it here even if nothing
            // below stores them, and they are not queued again.
            data.lateSummons.Clear();
            data.lateSummons.AddRange(waiting);
            // Entries for destroyed masters are not removed above, so without this they would stay
            // in the dictionary.
            PruneLateQueue();

            if (ready.Count == 0) return;
            CharacterMaster[] late = ready.ToArray();

            if (!NetworkServer.active || !owner) return;
            if (!PhainonContent.IsKhaslanaActive(owner))
            {
                Log.Info($"{owner.name}: the form ended before {late.Length} late arrival(s) were stored; they stay out.");
                return;
            }

            List<string> stored = new List<string>();
            List<string> left = new List<string>();
            List<string> temporaries = new List<string>();
            HashSet<CombatSquad> touchedSquads = new HashSet<CombatSquad>();

            foreach (CharacterMaster minion in late)
            {
                // A master destroyed meanwhile, or one already stored by another path, is passed
                // over.
                if (!minion || minion.GetComponent<StashedMinion>()) continue;

                CharacterBody body = minion.GetBody();
                if (!body || !body.healthComponent || !body.healthComponent.alive) { left.Add(Describe(minion)); continue; }

                //a temporary stays out: it expires on its own
                if (IsTemporary(minion)) { temporaries.Add(Describe(minion)); continue; }

                Store(owner, minion, touchedSquads);
                data.stashedMinions.Add(minion);
                stored.Add(Describe(minion));
            }

            foreach (CombatSquad squad in touchedSquads)
            {
                if (squad) squad.TriggerDefeatIfEmptyServer();
            }

            Log.Info($"{owner.name}: late arrivals stored {Join(stored)}" + (left.Count > 0 ? $"; left alone (no live body) {Join(left)}" : "") + (temporaries.Count > 0 ? $"; left out (temporary, expires on its own) {Join(temporaries)}" : "") + ".");
        }

        //An arrival that was destroyed in the meantime is dropped rather than held forever
        private static void PruneLateQueue()
        {
            List<CharacterMaster> forgotten = null;
            foreach (CharacterMaster minion in lateQueuedAt.Keys)
            {
                if (minion) continue;
                (forgotten ?? (forgotten = new List<CharacterMaster>())).Add(minion);
            }
            if (forgotten == null) return;

            foreach (CharacterMaster minion in forgotten)
            {
                lateQueuedAt.Remove(minion);
            }
        }

        //Called on the server once he is down to his own skills again (stage entry, or a death revive), with the new body still to be at hand
        internal static void Restore(CharacterMaster owner, string reason)
        {
            // While he still holds the form nothing comes back; the stash waits for a later call.
            if (!NetworkServer.active || !owner || PhainonContent.IsKhaslanaActive(owner)) return;

            CharacterBody ownerBody = owner.GetBody();
            // Returning here keeps the stash intact for the next call.
            if (!ownerBody || !ownerBody.healthComponent || !ownerBody.healthComponent.alive) return; //stage entry has not settled him yet

            PhainonMasterData data = PhainonMasterState.GetData(owner);
            if (data && data.stashedMinions.Count > 0) RestoreStored(owner, ownerBody, data, reason);
            // This runs even with nothing stashed, since the item drones were not part of the
            // stash.
            RearmItemSpawners(owner, ownerBody);
        }

        //put-away summons are respawned around where he stands, facing his way
        private static void RestoreStored(CharacterMaster owner, CharacterBody ownerBody, PhainonMasterData data, string reason)
        {
            List<string> restored = new List<string>();
            List<string> gone = new List<string>();

            int destroyed = 0;
            // Respawn goes through OnRespawn, whose Reattach removes the minion from this list.
            // The list is copied and cleared first so the loop does not walk a list that changes
            // under it.
            CharacterMaster[] stored = data.stashedMinions.ToArray();
            data.stashedMinions.Clear();

            //his characterDirection's yaw, else the plain body yaw
            float ownerYaw = ownerBody.characterDirection ? ownerBody.characterDirection.yaw : ownerBody.transform.eulerAngles.y;

            foreach (CharacterMaster minion in stored)
            {
                if (!minion) { destroyed++; continue; }

                StashedMinion mark = minion.GetComponent<StashedMinion>();
                //already has a body again: only the mark goes
                if (minion.hasBody)
                {
                    // DestroyImmediate, so a respawn later in the same frame is no longer treated
                    // as stored.
                    if (mark) UnityEngine.Object.DestroyImmediate(mark);
                    restored.Add($"{Describe(minion)} already back");
                    continue;
                }

                CharacterBody body = minion.Respawn(SpawnPoint(minion, ownerBody), Quaternion.Euler(0f, ownerYaw, 0f), false);
                if (body)
                {
                    Flash(body.gameObject, body.corePosition);
                    restored.Add(Describe(minion));
                }
                else
                {
                    // A failed respawn loses its mark and is not stashed again, so later respawns
                    // are not held back.
                    if (mark) UnityEngine.Object.DestroyImmediate(mark);
                    gone.Add(Describe(minion) + " failed to respawn");
                }
            }

            if (destroyed > 0) gone.Add($"{destroyed} gone (destroyed with a stage, or killed)");
            Log.Info(owner.name + ": " + reason + ": restored " + Join(restored) + (gone.Count > 0 ? "; " + string.Join(", ", gone) : "") + ".");
        }

        //The drone parts and dynamite drones are put back by their item behaviours when their slot is free at the form's end
        private static void RearmItemSpawners(CharacterMaster owner, CharacterBody ownerBody)
        {
            List<string> rearmed = new List<string>();

            DroneWeaponsBehavior parts = ownerBody.GetComponent<DroneWeaponsBehavior>();
            // Only a drone it had spawned, and only while the owner has room in that slot.
            if (parts && parts.hasSpawnedDrone && !owner.IsDeployableLimited(PartsSlot))
            {
                parts.RespawnNow();
                rearmed.Add("Spare Drone Parts");
            }

            DronesDropDynamiteBehaviour dynamite = ownerBody.GetComponent<DronesDropDynamiteBehaviour>();
            if (dynamite && dynamite.hasSpawnedDrone && !owner.IsDeployableLimited(DynamiteSlot))
            {
                dynamite.hasSpawnedDrone = false; //fires on its next tick once the delay has run out
                dynamite.spawnDelay = 0f;
                rearmed.Add("Box of Dynamite");
            }

            if (rearmed.Count > 0)
                Log.Info(owner.name + ": re-armed " + string.Join(", ", rearmed) + " (its drone slot was free at the form's end).");
        }

        private static CharacterBody OnRespawn(On.RoR2.CharacterMaster.orig_Respawn_Vector3_Quaternion_bool orig, CharacterMaster self, Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage)
        {
            // On clients nothing is marked or held back; the original always runs there.
            StashedMinion stored = NetworkServer.active && self ? self.GetComponent<StashedMinion>() : null;
            if (!stored)
            {
                //a respawn of a minion the stash never knew about (such as one recreated by a save load) while its host is Khaslana
                CharacterMaster host = NetworkServer.active && self ? UnmarkedKhaslanaMinion(self) : null;
                return host ? OnUnmarkedRespawn(orig, self, host, footPosition, rotation, wasRevivedMidStage) : orig(self, footPosition, rotation, wasRevivedMidStage);
            }

            //held back while its owner still holds the form
            if (stored.owner && PhainonContent.IsKhaslanaActive(stored.owner))
            {
                // blockLoggedAt starts at negative infinity, so the first refusal is always logged
                // and later ones at most every 30 seconds.
                if (Time.unscaledTime - stored.blockLoggedAt > BlockLogInterval)
                {
                    stored.blockLoggedAt = Time.unscaledTime;
                    Log.Info(self.name + ": respawn refused (stored while " + stored.owner.name + " is Khaslana).");
                }
                // A null body tells the caller that no respawn took place; the master and its mark
                // stay.
                return null;
            }

            //the body is spawned first, then its links are put back
            CharacterBody body = orig(self, footPosition, rotation, wasRevivedMidStage);
            if (body) Reattach(self, stored, body);
            return body;
        }

        //The Khaslana player who owns a minion without a stash mark, while summons are blocked
        private static CharacterMaster UnmarkedKhaslanaMinion(CharacterMaster minion)
        {
            // Players, and masters with no ownership component, are never handled here.
            if (!Config.khaslanaBlockSummons.Value || minion.playerCharacterMasterController || !minion.minionOwnership) return null;

            CharacterMaster host = minion.minionOwnership.ownerMaster;
            // A master listed as its own owner is excluded.
            if (!host || host == minion || !PhainonMasterState.IsPlayerMaster(host) || !PhainonContent.IsKhaslanaActive(host)) return null;

            return host;
        }

        //Stored when Store Minions is on and it is not temporary, killed otherwise
        private static CharacterBody OnUnmarkedRespawn(On.RoR2.CharacterMaster.orig_Respawn_Vector3_Quaternion_bool orig, CharacterMaster self, CharacterMaster owner, Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage)
        {
            PhainonMasterData data = PhainonMasterState.EnsureData(owner);
            if (Config.khaslanaStoreMinions.Value && data && !IsTemporary(self))
            {
                StashedMinion mark = self.gameObject.AddComponent<StashedMinion>();
                mark.owner = owner;
                // This path logs its own line, so the refusal throttle starts now.
                mark.blockLoggedAt = Time.unscaledTime;
                data.stashedMinions.Add(self);
                Log.Info(self.name + ": respawn refused and stored (" + owner.name + " is Khaslana; a minion he never stored, such as one recreated by a save load).");
                return null;
            }

            // The body is spawned and then killed through TrueKill, so the minion does not come
            // back again.
            CharacterBody body = orig(self, footPosition, rotation, wasRevivedMidStage);
            Log.Info(self.name + ": respawned while " + owner.name + " is Khaslana; killed " + (Config.khaslanaStoreMinions.Value ? "(temporary summon)." : "(Store Minions off)."));
            self.TrueKill();
            return body;
        }

        //his minion group, without players and what is already stored
        private static List<CharacterMaster> Minions(CharacterMaster owner)
        {
            List<CharacterMaster> minions = new List<CharacterMaster>();
            MinionOwnership.MinionGroup group = MinionOwnership.MinionGroup.FindGroup(owner.netId);
            MinionOwnership[] members = group?.members;
            // Bounded by both memberCount and the array length; a missing group yields an empty
            // list.
            for (int i = 0; group != null && members != null && i < group.memberCount && i < members.Length; i++)
            {
                CharacterMaster minion = members[i] ? members[i].GetComponent<CharacterMaster>() : null;
                if (minion && minion != owner && !minion.playerCharacterMasterController && !minion.GetComponent<StashedMinion>())
                    minions.Add(minion);
            }
            return minions;
        }

        internal static bool IsTemporary(CharacterMaster minion)
        {
            // A suicide timer or HealthDecay items mark a summon with a limited life.
            return minion.GetComponent<MasterSuicideOnTimer>() || (minion.inventory && minion.inventory.GetItemCountEffective(RoR2Content.Items.HealthDecay) > 0);
        }

        //marks it, notes its deployable slots and squads, takes it out of those squads and removes its body
        private static void Store(CharacterMaster owner, CharacterMaster minion, HashSet<CombatSquad> touchedSquads)
        {
            StashedMinion mark = minion.gameObject.AddComponent<StashedMinion>();
            mark.owner = owner;

            CharacterBody body = minion.GetBody();
            // The slots are found by matching each owner deployable's object to this body. A body
            // in two slots is noted twice.
            List<DeployableInfo> deployables = owner.deployablesList;
            if (body && deployables != null)
            {
                foreach (DeployableInfo info in deployables)
                {
                    if (info.deployable && info.deployable.gameObject == body.gameObject) mark.bodySlots.Add(info.slot);
                }
            }

            // The squads are recorded before removal so that Reattach can put it back in each one.
            foreach (CombatSquad squad in InstanceTracker.GetInstancesList<CombatSquad>())
            {
                if (squad && squad.ContainsMember(minion))
                {
                    mark.squads.Add(squad);
                    squad.RemoveMember(minion);
                    touchedSquads.Add(squad);
                }
            }

            if (body)
            {
                Flash(body.gameObject, body.corePosition);
                // Only the body goes; the master stays, so it can respawn later.
                minion.DestroyBody();
            }
        }

        //puts the new body back into the deployable slots and squads it held, then drops the mark
        private static void Reattach(CharacterMaster minion, StashedMinion mark, CharacterBody body)
        {
            CharacterMaster owner = mark.owner;
            if (owner && mark.bodySlots.Count > 0)
            {
                // A body respawned from the prefab may carry no Deployable, so one is added to
                // fill the slots.
                Deployable deployable = body.GetComponent<Deployable>();
                if (!deployable) deployable = body.gameObject.AddComponent<Deployable>();
                // An existing undeploy handler is kept. Otherwise, eviction from the owner's slot
                // kills the master, since losing the body alone would let it respawn.
                if (deployable.onUndeploy == null)
                {
                    deployable.onUndeploy = new UnityEvent();
                    deployable.onUndeploy.AddListener(() =>
                    {
                        if (minion) minion.TrueKill();
                    });
                }
                foreach (DeployableSlot slot in mark.bodySlots)
                {
                    owner.AddDeployable(deployable, slot);
                }
            }

            foreach (CombatSquad squad in mark.squads)
            {
                // Checked first so the minion never becomes a double member.
                if (squad && !squad.ContainsMember(minion)) squad.AddMember(minion);
            }

            PhainonMasterData data = PhainonMasterState.GetData(owner);
            if (data) data.stashedMinions.Remove(minion);
            // Removed at once, so any GetComponent check in this frame already sees it as
            // unstored.
            UnityEngine.Object.DestroyImmediate(mark);
        }

        //a free ground node near him that fits its hull, first close by, then farther out; his feet otherwise
        private static Vector3 SpawnPoint(CharacterMaster minion, CharacterBody ownerBody)
        {
            Vector3 fallback = ownerBody.footPosition;
            CharacterBody prefabBody = minion.bodyPrefab ? minion.bodyPrefab.GetComponent<CharacterBody>() : null;
            BaseAI ai = minion.GetComponent<BaseAI>();
            NodeGraph graph = ai ? ai.GetDesiredSpawnNodeGraph() : null;
            if (!graph || !prefabBody) return fallback;

            // One bit per hull class, e.g. a classification of 1 gives mask 2.
            HullMask hullMask = (HullMask)(1 << (int)prefabBody.hullClassification);
            for (int pass = 0; pass < 2; pass++)
            {
                // The first pass looks 3 to 20 m away and the second 0 to 60 m, skipping nodes
                // flagged NoCharacterSpawn.
                List<NodeGraph.NodeIndex> nodes = graph.FindNodesInRangeWithFlagConditions(fallback, pass == 0 ? 3f : 0f, pass == 0 ? 20f : 60f, hullMask, NodeFlags.None, NodeFlags.NoCharacterSpawn, false);
                // A random pick spreads several restored minions over the nodes.
                if (nodes.Count > 0 && graph.GetNodePosition(nodes[UnityEngine.Random.Range(0, nodes.Count)], out Vector3 position)) return position;
            }
            return fallback;
        }

        internal static void Flash(GameObject bodyObject, Vector3 position)
        {
            GameObject effect = Run.instance ? Run.instance.GetTeleportEffectPrefab(bodyObject) : null;
            if (effect) EffectManager.SimpleEffect(effect, position, Quaternion.identity, true);
        }

        internal static string Describe(CharacterMaster minion)
        {
            CharacterBody body = minion.GetBody();
            // The body's name if it has one, else the prefab's, else the master's; e.g.
            // "XBody(Clone)" becomes "XBody".
            return (body ? body.name : minion.bodyPrefab ? minion.bodyPrefab.name : minion.name).Replace("(Clone)", "");
        }

        private static string Join(List<string> names)
        {
            // An empty list gives "none"; ["A", "B"] gives "2 (A, B)".
            if (names.Count <= 0) return "none";
            return $"{names.Count} ({string.Join(", ", names)})";
        }
    }
}
