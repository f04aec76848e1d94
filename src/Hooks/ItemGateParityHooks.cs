using System;
using System.Collections.Generic;
using System.Reflection;
using HG;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Core;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Items;
using RoR2.Stats;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Retargets the item-count reads of a handful of game methods to ItemGate, so that Phainon's converted
    /// items are treated as his own there: contagious and suppressed item conversion, drone assembly, the hoard,
    /// Devotion eggs, pickup messages and confirmation, the pickup notification queue and run statistics.
    /// Each row is patched through StatHooks.RetargetItemCounts; a failed row only loses that parity.
    /// </summary>
    internal static class ItemGateParityHooks
    {
        /// <summary>Manually created IL hooks (the notification-queue overload that takes its arguments in one struct).</summary>
        private static readonly List<ILHook> hooks = new List<ILHook>();

        /// <summary>
        /// The Loss texts say what Phainon loses when a row's patch fails, and they go into the
        /// error log lines.
        /// </summary>
        private const string NoCorrupt = "Phainon's converted void items do not corrupt their originals";
        private const string NotCorrupted = "Phainon's converted items are not corrupted by his void items";

        /// <summary>
        /// Each row holds the method name for the logs, the loss text, and an action that attaches
        /// a manipulator. The notification-queue row builds its own ILHook and keeps it in hooks.
        /// </summary>
        private static readonly (string Method, string Loss, Action<ILContext.Manipulator> Hook)[] Rows = new[]
        {
            ("ContagiousItemManager.OnInventoryChangedGlobal", NoCorrupt,
                (Action<ILContext.Manipulator>)(m => IL.RoR2.Items.ContagiousItemManager.OnInventoryChangedGlobal += m)),
            ("ContagiousItemManager.TryQueueReplacement", NotCorrupted,
                m => IL.RoR2.Items.ContagiousItemManager.TryQueueReplacement += m),
            ("ContagiousItemManager.StepInventoryInfection", NoCorrupt,
                m => IL.RoR2.Items.ContagiousItemManager.StepInventoryInfection += m),
            ("DroneAssemblyStation.OfferItem", "Phainon cannot feed converted items to a drone assembly station",
                m => IL.RoR2.CharacterAI.DroneAssemblyStation.OfferItem += m),
            ("DrifterHoardController.InsertItem", "Phainon cannot feed converted items to the hoard",
                m => IL.RoR2.DrifterHoardController.InsertItem += m),
            ("LemurianEggController.OfferItem", "Phainon cannot offer a converted item to a Devotion egg",
                m => IL.RoR2.CharacterAI.LemurianEggController.OfferItem += m),
            ("SuppressedItemManager.OnInventoryChangedGlobal", "Phainon's converted suppressed items are not turned into their replacements",
                m => IL.RoR2.Items.SuppressedItemManager.OnInventoryChangedGlobal += m),
            ("GenericPickupController.HandlePickupMessage", "Phainon gets a pickup notification for items his converted void items corrupt",
                m => IL.RoR2.GenericPickupController.HandlePickupMessage += m),
            ("GenericPickupController.OnTriggerStay", "Phainon must confirm every pickup of a converted confirm-first item",
                m => IL.RoR2.GenericPickupController.OnTriggerStay += m),
            ("CharacterMasterNotificationQueue.PushItemNotification", "the pickup notification stack read ignores Phainon's converted items",
                m => hooks.Add(new ILHook(PushItemNotificationArgsOverload(), m, HookOrder.LastConfig))),
            ("StatManager.OnServerItemGiven", "run statistics record 0 as Phainon's highest stack of a converted item",
                m => IL.RoR2.Stats.StatManager.OnServerItemGiven += m),
        };

        /// <summary>Failures here cost parity, never a feature.</summary>
        internal static void Init()
        {
            // Every row is applied after all other IL hooks on the same method.
            var sites = new int[Rows.Length];
            // Every row starts at -1, so a row whose manipulator never ran shows up as failed in
            // the summary.
            for (var i = 0; i < Rows.Length; i++)
                sites[i] = -1;

            for (var i = 0; i < Rows.Length; i++)
            {
                // This is a per-iteration copy. The manipulator can run after the loop, and
                // capturing i would by then read Rows.Length.
                var row = i;
                try
                {
                    // The context applies only to hooks created inside this using block.
                    using (new DetourContext { After = { "*" } })
                        Rows[row].Hook(il => sites[row] = Retarget(il, Rows[row].Method, Rows[row].Loss));
                }
                catch (Exception ex)
                {
                    // A failed patch leaves the read as it was; the old behaviour, nothing broken.
                    sites[row] = -1;
                    Log.Error($"{nameof(ItemGateParityHooks)}: could not hook {Rows[row].Method}; {Rows[row].Loss}: {ex}");
                }
            }

            // Each entry reads like "StatManager.OnServerItemGiven 1".
            var counts = new string[Rows.Length];
            for (var i = 0; i < Rows.Length; i++)
                counts[i] = $"{Rows[i].Method} {sites[i]}";
            Log.Info($"{nameof(ItemGateParityHooks)}: item reads retargeted to {nameof(ItemGate)} ("
                     + string.Join(", ", counts) + " sites; expected 1 each, -1 = failed).");
        }

        /// <summary>The PushItemNotification overload that takes a PushItemNotificationArgs.</summary>
        private static MethodInfo PushItemNotificationArgsOverload()
        {
            var found = typeof(CharacterMasterNotificationQueue).GetMethod(
                nameof(CharacterMasterNotificationQueue.PushItemNotification),
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[] { typeof(CharacterMasterNotificationQueue.PushItemNotificationArgs) },
                null);
            // Throwing sends this row into Init's catch and its error log, instead of hooking a
            // null method.
            if (found == null)
                throw new MissingMethodException(nameof(CharacterMasterNotificationQueue),
                                                 nameof(CharacterMasterNotificationQueue.PushItemNotification) + "(PushItemNotificationArgs)");
            return found;
        }

        /// <summary>Retargets one method's item reads, logging an error when none was found.</summary>
        private static int Retarget(ILContext il, string method, string loss)
        {
            int count;
            try
            {
                // Exceptions are caught here so the error names the method. They report -1, the
                // same as a row that failed to hook.
                count = StatHooks.RetargetItemCounts(il, legacyName: false);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ItemGateParityHooks)}: retarget of the {method} item reads failed, left as they are; {loss}: {ex}");
                return -1;
            }
            // Zero means the hook applied but changed nothing. It is logged as an error and still
            // returned as 0, so the summary tells it apart from -1.
            if (count == 0)
                Log.Error($"{nameof(ItemGateParityHooks)}: no {nameof(Inventory)}.{nameof(Inventory.GetItemCountEffective)} read found in "
                          + $"{method} (game update?); {loss}.");
            return count;
        }
    }
}
