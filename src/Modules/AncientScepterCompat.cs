using AncientScepter;
using BepInEx.Bootstrap;
using PhainonMod.Survivors;
using RoR2;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
namespace PhainonMod.Modules
{
    // Registers Beginning of the End as the Ancient Scepter upgrade of Phainon's skill and removes the
    // Scepter's item display from his body.
    internal static class AncientScepterCompat
    {
        /// <summary>
        /// Must match Ancient Scepter's BepInEx GUID; BazaarCompat checks the same string on its
        /// own.
        /// </summary>
        internal const string PluginGuid = "com.DestroyedClone.AncientScepter";

        internal static bool Installed { get; private set; }

        private static ItemIndex scepterIndex = ItemIndex.None;

        internal static void Init()
        {
            // Init names no Ancient Scepter type, so it can run whether or not the plugin is
            // loaded.
            if (!Chainloader.PluginInfos.ContainsKey(PluginGuid))
            {
                Log.Info("AncientScepter: not installed.");
                return;
            }
            Installed = true;
        }

        // Only after Init found Ancient Scepter: this class names its types, and the JIT must not meet them
        // otherwise.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Register()
        {
            // Without the scepter skill def nothing is registered and the item is never resolved,
            // so HasScepter stays false.
            if (!Installed || !PhainonSurvivor.beginningOfTheEndScepterDef)
            {
                return;
            }
            bool registered = AncientScepterItem.instance.RegisterScepterSkill(
                PhainonSurvivor.beginningOfTheEndScepterDef, "PhainonBody",
                PhainonSurvivor.beginningOfTheEndDef);
            // The item index is resolved once every catalog is built, and the result of that attempt is
            // logged too.
            RoR2Application.onLoad += SafeResolveItem;
            Log.Info("AncientScepter: Beginning of the End " +
                (registered ? "registered" : "NOT registered") + " for PhainonBody.");
        }

        private static void SafeResolveItem()
        {
            try
            {
                ResolveItem();
            }
            catch (Exception e)
            {
                // Reset so HasScepter stays false after a partial resolve.
                scepterIndex = ItemIndex.None;
                Log.Error("AncientScepter: resolving the item failed (no Scepter upgrade or" +
                    " Charge): " + e);
            }
        }

        /// <summary>
        /// NoInlining keeps the Ancient Scepter type references in this method, so a load failure
        /// surfaces at its call inside SafeResolveItem's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResolveItem()
        {
            ItemDef scepter = AncientScepterItem.instance != null
                ? AncientScepterItem.instance.ItemDef
                : null;
            scepterIndex = scepter ? scepter.itemIndex : ItemIndex.None;
            if (scepterIndex == ItemIndex.None)
            {
                Log.Warning("AncientScepter: the Scepter item was not found; Stardeath Verdict's" +
                    " upgrade and Charge stay off.");
                return;
            }
            Log.Info("AncientScepter: item " + scepter.name + " (index " + (int)scepterIndex + ").");
            RemoveDisplay(scepter);
        }

        // Removes the Scepter's display rules from Phainon's item display rule set at runtime.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveDisplay(ItemDef item)
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab("PhainonBody");
            ModelLocator modelLocator = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            CharacterModel model = modelLocator && modelLocator.modelTransform
                ? modelLocator.modelTransform.GetComponent<CharacterModel>()
                : null;
            ItemDisplayRuleSet ruleSet = model ? model.itemDisplayRuleSet : null;
            if (!ruleSet || ruleSet.FindDisplayRuleGroup(item).isEmpty)
            {
                Log.Info("AncientScepter: no Scepter display on Phainon to remove.");
                return;
            }
            ruleSet.SetDisplayRuleGroup(item, DisplayRuleGroup.empty);
            // The runtime copy of the rule groups is cleared as well.
            if (ruleSet.runtimeItemRuleGroups != null &&
                (int)item.itemIndex < ruleSet.runtimeItemRuleGroups.Length)
            {
                ruleSet.runtimeItemRuleGroups[(int)item.itemIndex] = DisplayRuleGroup.empty;
            }
            Log.Info("AncientScepter: display removed from " + ruleSet.name + ".");
        }

        internal static bool HasScepter(Inventory inventory)
        {
            // False for every inventory until ResolveItem has found the item.
            return scepterIndex != ItemIndex.None && inventory && inventory.GetItemCountEffective(scepterIndex) > 0;
        }

        internal static bool HasScepter(CharacterMaster master)
        {
            return master && HasScepter(master.inventory);
        }
    }
}
