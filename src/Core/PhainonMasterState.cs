using System.Collections.Generic;
using MonoMod.Cil;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Core
{
    // The single source of truth for everything Phainon owns: Coreflame,
    // Scourge, Eidolon and the transformation. The counters are the master's
    // permanent item counts; the body only carries buff mirrors of them.
    internal static class PhainonMasterState
    {
        /// <summary>
        /// Scourge counts run from 0 to 7; SetScourge clamps every write into that range.
        /// </summary>
        internal const int MaxScourge = 7;
        internal const int MaxEidolon = 6;

        internal const int TransformScourge = 4;
        internal const int StardeathCost = 4;
        internal const int StardeathTimeEidolon = 2;
        internal const int ArmorPenEidolon = 2;
        /// <summary>
        /// Coreflame counts run from 0 to 15; SetCoreflame clamps every write into that range, so a
        /// grant at 14 gains only 1.
        /// </summary>
        internal const int CoreflameCap = 15;
        // With Eidolon at 5 or more, every point of Coreflame granted is worth
        // two.
        internal const int CoreflameDoubleEidolon = 5;
        internal const int CoreflameGainMultiplier = 2;
        internal const int TransformCost = 12;
        internal const int RunStartCoreflame = 1;
        internal const int StageScourgeFloor = 2;
        internal const int StageKhaslanaScourge = 4;
        internal const int EternalCoreflameFloor = 15;

        // Brief invincibility after a revert.
        internal const float RevertInvincibility = 0.5f;
        // Set while we ourselves are putting counter items back (GuardCounters
        // redoing a remove_item), so our listener ignores the changes it makes.
        private static bool guarding;

        // Khaslana's scepter Charge meter; a double Stardeath spends 6 of it.
        internal const int MaxScepterCharge = 8;
        internal const int DoubleStardeathCharge = 6;

        // The Coreflame carried into the next form, read live so the config can
        // change between runs.
        internal static int RevertCoreflame => Mathf.Max(0, Config.formEndCoreflame.Value);

        internal static bool IsPlayerMaster(CharacterMaster master)
        {
            return master && master.playerCharacterMasterController;
        }

        // Defensive: should an AI master ever hold Phainon items (a conversion,
        // a leak around the gates), take them off again and say so.
        // Returns what was removed, or "" if it held nothing.
        internal static string StripFromAiMaster(CharacterMaster master)
        {
            // Strips only on the server and only from non-player masters; a player master is left
            // alone and yields "".
            if (!NetworkServer.active || !master || !master.inventory || IsPlayerMaster(master))
            {
                return "";
            }
            string removed = "";
            foreach (var definition in PhainonItems.All)
            {
                // A null definition counts as zero and is skipped.
                int count = (bool)definition ? master.inventory.GetItemCountPermanent(definition) : 0;
                if (count <= 0)
                {
                    continue;
                }
                master.inventory.RemoveItemPermanent(definition, count);
                // Builds a list such as "A 3, B 1" for the caller to log.
                removed += $"{(removed.Length > 0 ? ", " : "")}{definition.name} {count}";
            }
            return removed;
        }

        // Puts back any Phainon counter that dropped below what the mod last
        // set, and adopts any rise as the new expected count.
        internal static void GuardCounters(CharacterMaster master)
        {
            // Returning while guarding stops the restore below from re-entering this method
            // through the inventory-changed listener it fires.
            if (guarding || !NetworkServer.active || !master || !master.inventory || !IsPlayerMaster(master))
            {
                return;
            }
            var data = GetData(master);
            if (!data)
            {
                return;
            }
            string lost = "";
            // Set before any GiveItemPermanent so the resulting inventory change is ignored; the
            // finally clears it even if something throws.
            guarding = true;
            try
            {
                for (int i = 0; i < PhainonItems.All.Count; i++)
                {
                    var definition = PhainonItems.All[i];
                    int now = master.inventory.GetItemCountPermanent(definition);
                    // expectedCounts is indexed in step with PhainonItems.All, the same order
                    // SetCount uses.
                    int was = data.expectedCounts[i];
                    // A rise, from the mod or anywhere else, becomes the new baseline, so only
                    // drops are ever undone.
                    if (now > was)
                    {
                        data.expectedCounts[i] = now;
                        continue;
                    }
                    if (now >= was)
                    {
                        continue;
                    }
                    lost += $"{(lost.Length > 0 ? ", " : "")}{definition.name} {now} -> {was}";
                    try
                    {
                        // Gives back exactly the shortfall; for example, 3 found against 5
                        // expected gives 2.
                        master.inventory.GiveItemPermanent(definition, was - now);
                    }
                    catch (System.Exception e)
                    {
                        // The item is already restored when another listener throws, so the loop
                        // goes on to the remaining counters.
                        Log.Error($"{master.name}: {definition.name} restored, but another inventory-changed listener threw: {e}");
                    }
                }
            }
            finally
            {
                guarding = false;
            }
            // Warns at most once every 5 unscaled seconds, so repeated removals don't flood the
            // log.
            if (lost.Length > 0 && Time.unscaledTime - data.guardWarnedAt > 5f)
            {
                data.guardWarnedAt = Time.unscaledTime;
                Log.Warning($"{master.name}: counters lowered outside the mod; restored {lost}. To change them use ph_coreflame / ph_scourge / ph_eidolon / ph_charge / ph_revert, not remove_item.");
            }
        }

        internal static int GetCoreflame(CharacterMaster master) => Count(master, PhainonItems.Coreflame);
        internal static int GetScourge(CharacterMaster master) => Count(master, PhainonItems.Scourge);
        internal static int GetEidolon(CharacterMaster master) => Count(master, PhainonItems.Eidolon);

        // True while the transformation is up.
        internal static bool IsKhaslanaActive(CharacterMaster master) =>
            PhainonContent.IsKhaslanaActive(master);

        internal static void SetCoreflame(CharacterMaster master, int value)
        {
            SetCount(master, PhainonItems.Coreflame, Mathf.Clamp(value, 0, CoreflameCap));
        }

        internal static void AddCoreflame(CharacterMaster master, int delta)
        {
            SetCoreflame(master, GetCoreflame(master) + delta);
        }

        // Grants Coreflame honouring the Eidolon doubling, clamped to the cap.
        // Returns the amount actually gained, so a full cap left nothing to
        // announce.
        internal static int GainCoreflame(CharacterMaster master, int amount)
        {
            if (amount <= 0)
            {
                return 0;
            }
            int before = GetCoreflame(master);
            // With Eidolon 5 and an amount of 3, this adds 6. From 12 Coreflame the clamp stops at
            // 15, so this returns 3.
            AddCoreflame(master, amount * CoreflameGainFactor(master));
            return GetCoreflame(master) - before;
        }

        internal static int CoreflameGainFactor(CharacterMaster master)
        {
            return GetEidolon(master) >= CoreflameDoubleEidolon ? CoreflameGainMultiplier : 1;
        }

        internal static void SetScourge(CharacterMaster master, int value)
        {
            SetCount(master, PhainonItems.Scourge, Mathf.Clamp(value, 0, MaxScourge));
        }

        internal static void AddScourge(CharacterMaster master, int delta)
        {
            SetScourge(master, GetScourge(master) + delta);
        }

        internal static void SetEidolon(CharacterMaster master, int value)
        {
            SetCount(master, PhainonItems.Eidolon, Mathf.Clamp(value, 0, MaxEidolon));
        }

        internal static void AddEidolon(CharacterMaster master, int delta)
        {
            SetEidolon(master, GetEidolon(master) + delta);
        }

        internal static int GetScepterCharge(CharacterMaster master) => Count(master, PhainonItems.ScepterCharge);

        internal static void SetScepterCharge(CharacterMaster master, int value)
        {
            SetCount(master, PhainonItems.ScepterCharge, Mathf.Clamp(value, 0, MaxScepterCharge));
        }

        // Adds scepter Charge, only while Khaslana is up and the scepter is held.
        internal static void GainScepterCharge(CharacterMaster master, string source, int amount = 1)
        {
            // Charge only moves on the server, with the form up and the scepter held; otherwise
            // the call does nothing.
            if (!NetworkServer.active || !master || !IsKhaslanaActive(master) ||
                !AncientScepterCompat.HasScepter(master))
            {
                return;
            }
            int before = GetScepterCharge(master);
            SetScepterCharge(master, before + amount);
            Log.Info($"{master.name}: Charge {before} -> {GetScepterCharge(master)} ({source}).");
        }

        // A double Stardeath whose second cast never came spends its Charge
        // here instead.
        internal static void SettleDoubleStardeath(CharacterMaster master, string when)
        {
            var data = GetData(master);
            if (!NetworkServer.active || !data || !data.doubleStardeath)
            {
                return;
            }
            // Cleared first, so a second call, for example revert after clear, spends nothing
            // more.
            data.doubleStardeath = false;
            int before = GetScepterCharge(master);
            // The clamp floors at 0, so 4 Charge minus 6 leaves 0.
            SetScepterCharge(master, before - DoubleStardeathCharge);
            Log.Info($"{master.name}: double Stardeath spent {DoubleStardeathCharge} Charge ({before} -> {GetScepterCharge(master)}, {when}).");
        }

        // The Eidolon ceiling: one more than the stages cleared. Infinite Tower
        // has no stage ceiling.
        internal static int EidolonCap()
        {
            var run = Run.instance;
            if (!run || run is InfiniteTowerRun)
            {
                return MaxEidolon;
            }
            // With 0 stages cleared the cap is 1, and with 5 or more it is 6.
            return Mathf.Clamp(run.stageClearCount + 1, 0, MaxEidolon);
        }

        private static int Count(CharacterMaster master, ItemDef item)
        {
            if (!master || !master.inventory)
            {
                return 0;
            }
            return master.inventory.GetItemCountPermanent(item);
        }

        private static void SetCount(CharacterMaster master, ItemDef item, int value)
        {
            if (!NetworkServer.active || !master || !master.inventory)
            {
                return;
            }
            int delta = value - master.inventory.GetItemCountPermanent(item);
            // Only increases are refused for AI masters; decreases still go through, so counts can
            // be taken off them.
            if (delta > 0 && !IsPlayerMaster(master))
            {
                // AI copies carry the base kit and never gain Phainon items.
                Log.Warning($"{master.name}: refused +{delta} {item.name} on an AI master (AI copies get the base kit only).");
                return;
            }
            var data = GetData(master);
            if (data)
            {
                // Written before the inventory changes, so the GuardCounters call triggered by a
                // decrease sees the new value as expected and does not restore it.
                data.expectedCounts[PhainonItems.All.IndexOf(item)] = value;
            }
            try
            {
                if (delta > 0)
                {
                    master.inventory.GiveItemPermanent(item, delta);
                }
                else if (delta < 0)
                {
                    master.inventory.RemoveItemPermanent(item, -delta);
                }
            }
            catch (System.Exception e)
            {
                // Another mod's inventory-changed listener threw. The count
                // itself is written already, so note it and carry on.
                Log.Error($"{master.name}: {item.name} {delta:+0;-0} applied (now {master.inventory.GetItemCountPermanent(item)}), " +
                    $"but another inventory-changed listener threw: {e}");
                // The stats are marked dirty here because the listener chain broke partway after
                // the count changed.
                var changedBody = master.GetBody();
                if (changedBody)
                {
                    changedBody.MarkAllStatsDirty();
                }
            }
        }

        internal static PhainonMasterData GetData(CharacterMaster master)
        {
            if (!master)
            {
                return null;
            }
            return master.GetComponent<PhainonMasterData>();
        }

        internal static PhainonMasterData EnsureData(CharacterMaster master)
        {
            if (!NetworkServer.active || !master)
            {
                return null;
            }
            var data = master.GetComponent<PhainonMasterData>();
            return data ? data : master.gameObject.AddComponent<PhainonMasterData>();
        }

        internal static bool IsExiting(CharacterMaster master)
        {
            var data = GetData(master);
            return data && data.exiting;
        }

        internal static bool IsFinalHitStarted(CharacterMaster master)
        {
            var data = GetData(master);
            return data && data.finalHitEntered;
        }

        internal static float KhaslanaDuration(CharacterMaster master) => KhaslanaDurationFor(GetEidolon(master));

        internal static float KhaslanaDurationFor(int eidolon)
        {
            return Config.khaslanaBaseDuration.Value + Config.khaslanaDurationPerEidolon.Value * eidolon;
        }

        // Pays the transformation cost in Coreflame and begins Khaslana.
        internal static bool TryTransform(CharacterMaster master)
        {
            if (!NetworkServer.active || !master)
            {
                return false;
            }
            var body = master.GetBody();
            int coreflame = GetCoreflame(master);
            // Checks the cost and the live Phainon body here, before anything is paid.
            if (!IsPlayerMaster(master) || coreflame < TransformCost || IsKhaslanaActive(master) ||
                IsExiting(master) || !PhainonContent.IsPhainonBody(body) ||
                !body.healthComponent || !body.healthComponent.alive)
            {
                return false;
            }
            AddCoreflame(master, -TransformCost);
            Log.Info($"{master.name}: Transformation paid {TransformCost} Coreflame ({coreflame} -> {GetCoreflame(master)}).");
            BeginKhaslana(master);
            // Reports whether the form actually began, not merely that Coreflame was spent.
            return IsKhaslanaActive(master);
        }

        // The transformation proper: the stack item, Scourge +4, the timer
        // (none when permanent), a debuff cleanse, full health, and the swap to
        // Khaslana. Used by both the paid transform and the dev command.
        internal static void BeginKhaslana(CharacterMaster master)
        {
            if (!NetworkServer.active || !master)
            {
                return;
            }
            var body = master.GetBody();
            if (!PhainonContent.IsPhainonBody(body) || !body.healthComponent || !body.healthComponent.alive)
            {
                Log.Warning($"BeginKhaslana: {master.name} has no live Phainon body.");
                return;
            }
            if (IsKhaslanaActive(master))
            {
                return;
            }
            if (!IsPlayerMaster(master))
            {
                Log.Warning($"BeginKhaslana: {master.name} is an AI master; AI copies never transform.");
                return;
            }
            var data = EnsureData(master);
            data.exiting = false;
            data.finalHitEntered = false;
            SetCount(master, PhainonItems.KhaslanaActive, 1);
            AddScourge(master, TransformScourge);
            // With base 10 s and 2 s per Eidolon, Eidolon 3 gives 16 s; a permanent form keeps 0.
            data.khaslanaTimeLeft = data.permanent ? 0f : KhaslanaDuration(master);
            MinionStash.OnTransform(master);
            // The vanilla cleanse, plus a sweep of the refused debuffs it left
            // behind. PermanentCurse is kept.
            var cleared = DebuffStacks(body);
            CleanseSystem.CleanseBodyServer(body, true, false, false, true, true, false);
            ClearLeftoverDebuffs(body, cleared);
            body.healthComponent.Networkhealth = body.healthComponent.fullHealth;
            RefreshMirrorBuffs(master);
            Log.Info($"{master.name}: Khaslana begins (Scourge {GetScourge(master)}, Eidolon {GetEidolon(master)}, " +
                (data.permanent ? "no timer)." : $"{data.khaslanaTimeLeft:0.#} s)."));
            Net.FormStateNet.Enter(body, typeof(KhaslanaSpawn));
        }

        // Starts the end of the form: invincibility while the body waits in the
        // final-hit state, with a deadline for the wait.
        internal static void BeginExit(CharacterMaster master, string reason)
        {
            if (!NetworkServer.active || !master || !IsKhaslanaActive(master))
            {
                return;
            }
            var data = EnsureData(master);
            // A second exit request while one is in progress adds no extra buff stacks.
            if (data.exiting)
            {
                return;
            }
            data.exiting = true;
            data.exitingSince = Time.fixedTime;
            // The deadline is 2 fixed-time seconds after the exit starts.
            data.exitDeadline = Time.fixedTime + 2f;
            data.finalHitEntered = false;
            var body = master.GetBody();
            Log.Info($"{master.name}: Khaslana exit ({reason}).");
            if (body)
            {
                // One stack each; RemoveExitBuffs takes off exactly one of each.
                body.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                body.AddBuff(DLC2Content.Buffs.HiddenRejectAllDamage);
                GodModeHold.Add(body);
                RefreshMirrorBuffs(master);
                Net.FormStateNet.Enter(body, typeof(KhaslanaFinalHitWait));
            }
        }

        // Ends the form: settles any double Stardeath, grants an Eidolon up to
        // the stage ceiling and the configured Coreflame, refills health and
        // grants a brief invincibility.
        internal static void Revert(CharacterMaster master)
        {
            if (!NetworkServer.active || !master || !IsKhaslanaActive(master))
            {
                return;
            }
            var revertData = EnsureData(master);
            // Read before anything below resets the flag; only an exit path added buffs that need
            // removing.
            bool wasExiting = revertData.exiting;
            var body = master.GetBody();
            SettleDoubleStardeath(master, "the form ended before the second cast finished");
            var swap = body ? body.GetComponent<KhaslanaSwapController>() : null;
            if (swap)
            {
                swap.Unswap();
            }
            SetCount(master, PhainonItems.KhaslanaActive, 0);
            revertData.khaslanaTimeLeft = 0f;
            // The form's last gauge reading, gone with it.
            Hooks.AdaptiveArmorHooks.ResetArmor(body);
            int cap = EidolonCap();
            // True only when the stage ceiling, not the E6 maximum, blocked the Eidolon; it is
            // used only for the log.
            bool held = GetEidolon(master) >= cap && GetEidolon(master) < MaxEidolon;
            if (GetEidolon(master) < cap)
            {
                AddEidolon(master, 1);          // +1 per successful transformation; E6 cap, stage ceiling
            }
            // Added after the Eidolon step, so a revert that reaches Eidolon 5 already gets the
            // doubled rate if RevertCoreflame passes through a gain path; here it is a plain add,
            // clamped to 15.
            AddCoreflame(master, RevertCoreflame);
            if (body && body.healthComponent && body.healthComponent.alive)
            {
                body.healthComponent.Networkhealth = body.healthComponent.fullHealth;
                if (wasExiting)
                {
                    // The open-ended exit buffs go before the timed ones are added, so only the
                    // brief window is left.
                    RemoveExitBuffs(body);
                }
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, RevertInvincibility);
                body.AddTimedBuff(DLC2Content.Buffs.HiddenRejectAllDamage, RevertInvincibility);
                if (wasExiting)
                {
                    // Keeps the final-hit hold in step with the timed invincibility window.
                    GodModeHold.Extend(body, RevertInvincibility);
                }
            }
            // Exit flags are cleared last, after the rewards, so IsExiting stays true throughout
            // the revert.
            revertData.exiting = false;
            revertData.finalHitEntered = false;
            RefreshMirrorBuffs(master);
            Log.Info($"{master.name}: reverted to Phainon (Coreflame {GetCoreflame(master)}, Scourge {GetScourge(master)}, " +
                $"Eidolon {GetEidolon(master)}{(held ? $", held at the stage cap {cap}" : "")}).");
            MinionStash.Restore(master, "form ended");
        }

        private static void RemoveExitBuffs(CharacterBody body)
        {
            // Also any final-hit hold still open, so no immunity is left behind.
            GodModeHold.Remove(body);
            if (body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                body.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            if (body.HasBuff(DLC2Content.Buffs.HiddenRejectAllDamage))
            {
                body.RemoveBuff(DLC2Content.Buffs.HiddenRejectAllDamage);
            }
        }

        // Clears an exit flag that outlived the form (a revert cut short).
        internal static void ClearStaleExit(CharacterMaster master, PhainonMasterData data)
        {
            Log.Warning($"{master.name}: exit flag still set {Time.fixedTime - data.exitingSince:0.#} s after the form ended " +
                "(revert cut short); clearing it.");
            data.exiting = false;
            data.finalHitEntered = false;
            data.khaslanaTimeLeft = 0f;
            var body = master.GetBody();
            if (body)
            {
                RemoveExitBuffs(body);
            }
            RefreshMirrorBuffs(master);
        }

        // Drops the form without the revert's rewards.
        internal static void ClearFormWithoutReward(CharacterMaster master)
        {
            if (!NetworkServer.active || !master)
            {
                return;
            }
            SettleDoubleStardeath(master, "the form was cleared");
            SetCount(master, PhainonItems.KhaslanaActive, 0);
            Hooks.AdaptiveArmorHooks.ResetArmor(master.GetBody());
            var data = GetData(master);
            if (data)
            {
                if (data.exiting && master.GetBody())
                {
                    RemoveExitBuffs(master.GetBody());
                }
                data.exiting = false;
                data.finalHitEntered = false;
                data.khaslanaTimeLeft = 0f;
            }
        }

        // Sets the remaining form time of a running, timed form.
        internal static void SetKhaslanaTime(CharacterMaster master, float seconds)
        {
            var data = EnsureData(master);
            // EnsureData returns null off the server, so clients stop here.
            if (!data || !IsKhaslanaActive(master) || data.permanent || data.exiting)
            {
                return;
            }
            // A negative time is stored as 0.
            data.khaslanaTimeLeft = Mathf.Max(0f, seconds);
            RefreshMirrorBuffs(master);
        }

        // The body's refused debuffs as "name xN" strings, for the transform
        // log.
        private static List<string> DebuffStacks(CharacterBody body)
        {
            var stacks = new List<string>();
            // Walks every buff index in the catalog.
            for (var i = (BuffIndex)0; i < (BuffIndex)BuffCatalog.buffCount; i++)
            {
                var buff = BuffCatalog.GetBuffDef(i);
                int count = Hooks.ImmunityHooks.Refused(buff) ? body.GetBuffCount(i) : 0;
                if (count > 0)
                {
                    stacks.Add($"{buff.name} x{count}");
                }
            }
            return stacks;
        }

        // Empties the timed stacks of every refused debuff the vanilla cleanse
        // left, then zeroes any raw count still standing. PermanentCurse is left
        // alone.
        private static void ClearLeftoverDebuffs(CharacterBody body, List<string> before)
        {
            var cleared = new List<string>();
            for (var i = (BuffIndex)0; i < (BuffIndex)BuffCatalog.buffCount; i++)
            {
                var buff = BuffCatalog.GetBuffDef(i);
                if (!Hooks.ImmunityHooks.Refused(buff) ||
                    buff == RoR2Content.Buffs.PermanentCurse)
                {
                    continue;
                }
                int count = body.GetBuffCount(i);
                if (count <= 0)
                {
                    continue;
                }
                // ClearTimedBuffs removes only timed stacks, so any untimed stacks left are zeroed
                // directly.
                body.ClearTimedBuffs(i);
                if (body.GetBuffCount(i) > 0)
                {
                    body.SetBuffCount(i, 0);
                }
                cleared.Add($"{buff.name} x{count}");
            }
            Log.Info($"{body.name}: transform cleanse: had {JoinOrNone(before)}; the vanilla cleanse left {JoinOrNone(cleared)}" +
                (cleared.Count > 0 ? ", cleared" : "") + (body.HasBuff(RoR2Content.Buffs.PermanentCurse) ? " (PermanentCurse kept)" : "") + ".");
        }

        private static string JoinOrNone(List<string> items)
        {
            return items.Count > 0 ? string.Join(", ", items) : "no debuff";
        }

        // Mirrors the counters onto the body as buff counts, which clients can
        // read.
        internal static void RefreshMirrorBuffs(CharacterMaster master)
        {
            if (!NetworkServer.active || !master)
            {
                return;
            }
            var body = master.GetBody();
            if (!PhainonContent.IsPhainonBody(body))
            {
                return;
            }
            SetBuff(body, PhainonBuffs.CoreflameMirror, GetCoreflame(master));
            SetBuff(body, PhainonBuffs.ScourgeMirror, GetScourge(master));
            SetBuff(body, PhainonBuffs.EidolonMirror, GetEidolon(master));
            RefreshTimerBuffs(master, body);
        }

        // The Khaslana-only mirrors (timer and eternity line).
        internal static void RefreshTimerBuffs(CharacterMaster master, CharacterBody body)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            var data = GetData(master);
            bool khaslana = IsKhaslanaActive(master);
            // At Eidolon 6 the form shows the eternity line instead of a countdown.
            bool eternal = GetEidolon(master) >= MaxEidolon;
            bool timed = khaslana && !eternal && data && !data.exiting;
            // CeilToInt so the display holds at its current number until a full
            // second has genuinely elapsed, then steps down.
            SetBuff(body, PhainonBuffs.KhaslanaTime, timed ? Mathf.CeilToInt(data.khaslanaTimeLeft) : 0);
            SetBuff(body, PhainonBuffs.KhaslanaEternal, khaslana && eternal ? 1 : 0);
            if (!timed)
            {
                // No running timer behind the mirror, so nothing is held.
                SetBuff(body, PhainonBuffs.KhaslanaTimeHeld, 0);
            }
        }

        // Marks the timer display as held.
        internal static void SetTimerHeld(CharacterBody body, bool held)
        {
            if (NetworkServer.active && body)
            {
                SetBuff(body, PhainonBuffs.KhaslanaTimeHeld, held ? 1 : 0);
            }
        }

        private static void SetBuff(CharacterBody body, BuffDef buff, int count)
        {
            // Writes only on a change, so repeated refreshes leave unchanged buffs untouched.
            if (buff && body.GetBuffCount(buff) != count)
            {
                body.SetBuffCount(buff.buffIndex, count);
            }
        }
    }
}
