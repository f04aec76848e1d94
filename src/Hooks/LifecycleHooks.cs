using EntityStates;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Death and run-lifecycle bookkeeping. The fatal-hit reaction itself lives in
    /// UmbraHooks.
    /// </summary>
    internal static class LifecycleHooks
    {
        internal static void Init()
        {
            // Both master-level kill paths are hooked, since either one can end a body without any
            // damage being dealt. The server death event is only logged and cleaned up afterwards.
            On.RoR2.CharacterMaster.TrueKill_GameObject_GameObject_DamageTypeCombo += OnTrueKill;
            On.RoR2.HealthComponent.Suicide += OnSuicide;
            GlobalEventManager.onCharacterDeathServer += OnCharacterDeathServer;

            Stage.onServerStageBegin += OnServerStageBegin;

            CharacterBody.onBodyStartGlobal += OnBodyStartGlobal;

            Inventory.onInventoryChangedGlobal += OnInventoryChangedGlobal;

            // These feature hooks install only if every subscription above succeeded. If one of
            // them throws, the whole group is reported under the LifecycleHooks.Init name.
            UmbraHooks.Init();
            ItemPickupHooks.Init();
            HurtCoreflameHooks.Init();
        }

        private enum Intercept { PassThrough, Swallow }

        // Shared by TrueKill and Suicide: during Khaslana a master-level kill is
        // swallowed and the form's exit begins instead, unless a run-ending kill
        // is in progress. Damage-based kills never reach here.
        private static Intercept Decide(CharacterBody body, DamageTypeCombo damageType, string reason)
        {
            // Server-only: on clients every kill passes through. A body outside the Khaslana form
            // is never intercepted here.
            if (!NetworkServer.active || !PhainonContent.IsKhaslana(body))
                return Intercept.PassThrough;
            CharacterMaster master = body.master;
            if (!master || !PhainonContent.IsKhaslanaActive(master))
                return Intercept.PassThrough;
            if (RunEndKill.active)
            {
                // A run-ending kill goes through; the flags that would stop it are cleared first.
                body.bodyFlags &= ~(CharacterBody.BodyFlags.ImmuneToVoidDeath | (CharacterBody.BodyFlags)0x800000);
                Log.Info(body.name + ": run-ending " + reason + " allowed through.");
                return Intercept.PassThrough;
            }
            // A void-death kill is swallowed without starting an exit. Only other kill types begin
            // one.
            if ((damageType.damageType & DamageType.VoidDeath) != 0)
                return Intercept.Swallow;
            // The exit begins at most once. Further kills while it is pending are swallowed and do
            // not restart it.
            if (!PhainonMasterState.IsExiting(master))
                PhainonMasterState.BeginExit(master, reason);
            return Intercept.Swallow;
        }

        private static void OnTrueKill(On.RoR2.CharacterMaster.orig_TrueKill_GameObject_GameObject_DamageTypeCombo orig,
            CharacterMaster self, GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageTypeOverride)
        {
            // The god-mode check runs before the Khaslana decision, so a held body refuses the
            // kill in either form. If self is null, both checks are skipped and orig still runs.
            if (self && GodModeRefuses(self.GetBody(), killerOverride, inflictorOverride, damageTypeOverride, "TrueKill"))
                return;
            if (self && Decide(self.GetBody(), damageTypeOverride, "truekill") == Intercept.Swallow)
                return;
            orig(self, killerOverride, inflictorOverride, damageTypeOverride);
        }

        private static void OnSuicide(On.RoR2.HealthComponent.orig_Suicide orig,
            HealthComponent self, GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageType)
        {
            if (self && GodModeRefuses(self.body, killerOverride, inflictorOverride, damageType, "Suicide"))
                return;
            if (self && Decide(self.body, damageType, "suicide") == Intercept.Swallow)
                return;
            orig(self, killerOverride, inflictorOverride, damageType);
        }

        /// <summary>
        /// Logs and refuses master-level kills aimed at a body that god mode still
        /// holds, naming the killer, inflictor and damage type. During a run-ending
        /// kill the hold is dropped and the kill goes through.
        /// </summary>
        private static bool GodModeRefuses(CharacterBody body, GameObject killer, GameObject inflictor,
            DamageTypeCombo damageType, string kind)
        {
            if (!NetworkServer.active || !GodModeHold.IsActive(body))
                return false;
            if (RunEndKill.active)
            {
                // The hold is dropped and false is returned, so Decide still runs for this kill
                // and also lets it through during a run-ending kill.
                GodModeHold.DropForRunEnd(body);
                return false;
            }
            // The stack trace is logged because the killer and inflictor names alone do not show
            // which caller issued the kill.
            Log.Warning(body.name + ": " + kind + " refused by god mode (" + GodModeHold.Get(body).Describe()
                + "): killer " + Describe(killer) + ", inflictor " + Describe(inflictor) + ", "
                + DescribeDamageType(damageType) + "." + "\n" + System.Environment.StackTrace);
            return true;
        }

        private static string Describe(GameObject obj) => obj ? obj.name : "none";

        private static string DescribeDamageType(DamageTypeCombo damageType)
            => $"damage type {damageType.damageType} / {damageType.damageTypeExtended} / {damageType.damageSource}";

        private static void OnCharacterDeathServer(DamageReport report)
        {
            // Logging comes before the Khaslana check, so every player Phainon death is logged in
            // either form.
            LogPhainonDeath(report);

            CharacterBody victim = report?.victimBody;
            if (!PhainonContent.IsKhaslana(victim))
                return;

            CharacterMaster master = victim.master;
            // Both branches clear the form without its reward. They differ only in log level.
            if (RunEndKill.active)
            {
                Log.Info(victim.name + " died as Khaslana in a run-ending kill; clearing the form.");
                PhainonMasterState.ClearFormWithoutReward(master);
                return;
            }

            // A missing damageInfo prints an empty damage type here rather than throwing.
            Log.Warning(victim.name + " died as Khaslana (damage type " + report.damageInfo?.damageType.damageType
                + "); clearing the form.");
            PhainonMasterState.ClearFormWithoutReward(master);
        }

        // Every death of a player body, whatever the cause or damage flags, gets
        // logged with the body name and what was recorded at that moment (god mode,
        // invincibility buffs, state machines), so a death the mod's recovery could
        // not block shows up as a traceable cause rather than only the game over.
        private static void LogPhainonDeath(DamageReport report)
        {
            CharacterBody victim = report?.victimBody;
            if (!NetworkServer.active || !PhainonContent.IsPhainonBody(victim) || !PhainonMasterState.IsPlayerMaster(victim.master))
                return;
            DeathBackstop.NoteDeathEvent(victim.healthComponent);
            DamageInfo info = report.damageInfo;
            int invincible = victim.GetBuffCount(RoR2Content.Buffs.HiddenInvincibility);
            int rejectAll = victim.GetBuffCount(DLC2Content.Buffs.HiddenRejectAllDamage);
            GodModeHold hold = GodModeHold.Get(victim);
            // Any one of the four blocks counts: either buff stack above zero, an active hold, or
            // the health component's godMode.
            bool blocked = invincible > 0 || rejectAll > 0
                || (hold && hold.Active) || (victim.healthComponent && victim.healthComponent.godMode);
            string states = "";
            // This lists each state machine as "customName StateName", comma-separated, or "none"
            // for a machine with no state. The list stays empty when the body has none.
            foreach (EntityStateMachine machine in victim.GetComponents<EntityStateMachine>())
            {
                if (machine)
                    states += (states.Length > 0 ? ", " : "") + machine.customName + " " + (machine.state?.GetType().Name ?? "none");
            }
            string summary = "Death: " + victim.name + " (" + (PhainonContent.IsKhaslana(victim) ? "Khaslana" : "Phainon") + ") killed by "
                + (report.attackerBody ? report.attackerBody.name : Describe(info?.attacker))
                + ", inflictor " + Describe(info?.inflictor)
                + ", " + (info != null ? DescribeDamageType(info.damageType) : "no damage info") + ", "
                + string.Format("damage {0:0.#} (info {1:0.#}), health before ", report.damageDealt, info?.damage ?? 0f)
                + string.Format("{0:0.#}; HiddenInvincibility {1}, HiddenRejectAllDamage ", report.combinedHealthBeforeDamage, invincible)
                + string.Format("{0}, godMode {1}", rejectAll, victim.healthComponent && victim.healthComponent.godMode)
                + string.Format("{0}, run-end kill {1}; {2}.",
                    hold ? " (hold: " + hold.Describe() + ")" : "", RunEndKill.active, states);
            // During a run-ending kill, a death through a block is expected and goes to Info
            // instead.
            if (blocked && !RunEndKill.active)
            {
                // A block should have stopped this: it means the kill went around it,
                // and the stack says from where.
                Log.Warning(summary + " A damage block was on: the kill went around it.\n" + System.Environment.StackTrace);
                return;
            }
            Log.Info(summary);
        }

        private static bool AnyPhainonPlayer()
        {
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (player && PhainonContent.IsPhainonMaster(player.master))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each stage, Scourge is raised to its floor, or gains a stage bonus under
        /// Khaslana. Server-only.
        /// </summary>
        private static void OnServerStageBegin(Stage stage)
        {
            // The stage line is written only when some player plays Phainon. The per-master loop
            // below runs regardless.
            if (AnyPhainonPlayer())
            {
                // One line per stage change, with the count (Run.stageClearCount) and
                // the Eidolon cap it implies; this is what a run log is checked against.
                SceneDef scene = SceneCatalog.mostRecentSceneDef;
                Log.Info("Stage " + (scene
                    ? scene.cachedName + " (" + scene.sceneType + ")"
                    : "?") + " begins: stages cleared " + (Run.instance ? Run.instance.stageClearCount : 0) + ", Eidolon cap " + PhainonMasterState.EidolonCap() + ".");
            }
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                // Only player-owned Phainon masters are touched. AI copies keep their base kit.
                if (!PhainonContent.IsPhainonMaster(master) || !PhainonMasterState.IsPlayerMaster(master))
                    continue;
                if (PhainonMasterState.IsKhaslanaActive(master))
                {
                    int before = PhainonMasterState.GetScourge(master);
                    // Under Khaslana, 4 Scourge is added instead of applying the floor.
                    PhainonMasterState.AddScourge(master, PhainonMasterState.StageKhaslanaScourge);
                    Log.Info($"{master.name}: stage starts as Khaslana, Scourge {before} -> {PhainonMasterState.GetScourge(master)}.");
                }
                else if (PhainonMasterState.GetScourge(master) < PhainonMasterState.StageScourgeFloor)
                {
                    PhainonMasterState.SetScourge(master, PhainonMasterState.StageScourgeFloor);
                }
                // At Eidolon 6 Coreflame starts each stage full.
                if (PhainonMasterState.GetEidolon(master) >= PhainonMasterState.MaxEidolon && PhainonMasterState.GetCoreflame(master) < PhainonMasterState.EternalCoreflameFloor)
                    PhainonMasterState.SetCoreflame(master, PhainonMasterState.EternalCoreflameFloor);
            }
        }

        // Every body that starts. A Phainon body: first-build setup, and a swap
        // to Khaslana if the item is present but the body was not swapped. Any
        // other body on a master that holds Khaslana: the form is cleared
        // without its payoff.
        private static void OnBodyStartGlobal(CharacterBody body)
        {
            if (!PhainonContent.IsPhainonBody(body))
            {
                // The body itself may be null, so the master is read through a guarded access.
                CharacterMaster foreign = body ? body.master : null;
                // A master holding Khaslana that starts any non-Phainon body loses the form. This
                // happens on the server only.
                if (NetworkServer.active && foreign && PhainonContent.IsKhaslanaActive(foreign))
                {
                    Log.Warning(foreign.name + " took " + body.name + " while Khaslana; clearing the form without reward.");
                    PhainonMasterState.ClearFormWithoutReward(foreign);
                }
                return;
            }
            CharacterMaster master = body.master;
            // A null master skips this branch and reaches the server-only return further down.
            if (master && !PhainonMasterState.IsPlayerMaster(master))
            {
                // One of ours on an AI-owned master: the base kit only. Strip
                // anything the copied inventory brought along, and never write it
                // back into our per-master data either.
                string stripped = PhainonMasterState.StripFromAiMaster(master);
                // An empty string means nothing was removed. The strip itself runs on every peer;
                // only the Info line is server-only.
                if (stripped.Length > 0)
                    Log.Warning($"{body.name}: AI copy ({master.name}) started holding {stripped}; removed (base kit only).");
                if (NetworkServer.active)
                    Log.Info($"Umbra: {body.name} started on AI master {master.name} (team {master.teamIndex}): base kit only.");
                return;
            }
            if (PhainonContent.IsKhaslanaActive(master))
            {
                KhaslanaSwapController swap = body.GetComponent<KhaslanaSwapController>();
                // This repairs a body that started without the swap. It runs on every peer, before
                // the server-only check.
                if (swap && !swap.isKhaslana)
                {
                    Log.Warning(body.name + ": Khaslana item present but the body was not swapped after Start; swapping now.");
                    swap.Swap();
                }
            }
            if (!NetworkServer.active || !master)
                return;

            PhainonMasterData data = PhainonMasterState.EnsureData(master);
            // Initialization runs once per data object. Later bodies on the same master skip it.
            if (!data.initialized)
            {
                // New player master (new run or continue): allowances from current counters.
                data.initialized = true;
                // The high-water mark starts at the permanent items already held when the data is
                // created.
                data.itemHighWater = ItemPickupHooks.PermanentItemTotal(master.inventory);
                // These floors (Coreflame 1, Scourge 2) are applied only at first initialization.
                // After that, the stage hook keeps the Scourge floor.
                if (PhainonMasterState.GetCoreflame(master) < PhainonMasterState.RunStartCoreflame)
                    PhainonMasterState.SetCoreflame(master, PhainonMasterState.RunStartCoreflame);
                if (PhainonMasterState.GetScourge(master) < PhainonMasterState.StageScourgeFloor)
                    PhainonMasterState.SetScourge(master, PhainonMasterState.StageScourgeFloor);
                // A permanent or exiting form gets no timer reset.
                if (PhainonContent.IsKhaslanaActive(master) && !data.permanent && !data.exiting)
                {
                    // New data on a master that already holds Khaslana (a save load):
                    // the timer starts full.
                    data.khaslanaTimeLeft = PhainonMasterState.KhaslanaDuration(master);
                    Log.Info($"{master.name}: new master data while Khaslana (save load): timer set to the full "
                        + $"{data.khaslanaTimeLeft:0.#} s (Eidolon {PhainonMasterState.GetEidolon(master)}).");
                }
            }
            // This runs after initialization, so a pending exit is reverted even on freshly
            // created data.
            if (data.exiting && PhainonContent.IsKhaslanaActive(master))
            {
                // A body appeared while an exit was pending: back to Phainon.
                Log.Warning(body.name + ": started while a Khaslana exit was pending; reverting.");
                PhainonMasterState.Revert(master);
            }
            // Counters are guarded before the buffs are rebuilt, so the buffs reflect the
            // corrected values.
            PhainonMasterState.GuardCounters(master);
            // Fresh bodies: reset to the counter-derived state.
            PhainonMasterState.RefreshMirrorBuffs(master);
        }

        private static void OnInventoryChangedGlobal(Inventory inventory)
        {
            // Server-only. Non-Phainon masters are ignored.
            if (!NetworkServer.active || !inventory)
                return;
            CharacterMaster master = inventory.GetComponent<CharacterMaster>();
            if (!master || !PhainonContent.IsPhainonMaster(master))
                return;
            // AI copies return before GuardCounters, so their inventory never touches the
            // per-master counters.
            if (!PhainonMasterState.IsPlayerMaster(master))
            {
                // Inventory given to an AI copy after spawn (drops, boss items, other
                // mods): base kit only, and never back into our per-master data.
                string stripped = PhainonMasterState.StripFromAiMaster(master);
                if (stripped.Length > 0)
                    Log.Warning($"{master.name}: AI copy was given {stripped}; removed (base kit only).");
                return;
            }
            PhainonMasterState.GuardCounters(master);
            PhainonMasterState.RefreshMirrorBuffs(master);
        }
    }
}
