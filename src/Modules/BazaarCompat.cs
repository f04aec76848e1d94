/*
 * Init depends on BepInEx's chainloader having filled PluginInfos already. It keeps the Bazaar
 * plugin instance in bazaar for the later config step. It subscribes SafeMigrateConfig to
 * RoR2Application.onLoad only after the API call succeeded, so the config is updated only when a
 * reward default was set.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RoR2;
namespace PhainonMod.Modules
{
    // BazaarIsMyHaven's Donation Altar: sets Phainon's reward list through the mod's public
    // BazaarAPI.SetSurvivorDonationReward(string, string), found by reflection, and once the game
    // has loaded moves an untouched old default in its config to the current reward. A player's own
    // entry is left alone.
    internal static class BazaarCompat
    {
        internal const string PluginGuid = "Def.BazaarIsMyHaven";

        internal const string ScepterReward = "ITEM_ANCIENT_SCEPTER";

        /// <summary>
        /// Used whenever the Ancient Scepter reward cannot be offered.
        /// </summary>
        internal const string FallbackReward = "Tier3 | 2xTier2";

        /// <summary>
        /// Together with the two current rewards, the values the migration treats as unchanged by
        /// the player.
        /// </summary>
        private const string OldDefaultReward = "3xScrapGreen";
        private static readonly ConfigDefinition RewardKey =
            new ConfigDefinition("11 Donate", "RewardListPhainon");

        private static BaseUnityPlugin bazaar;

        internal static void Init()
        {
            // Returns quietly when the plugin is absent or has no live instance.
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out PluginInfo info) || !info.Instance)
            {
                return;
            }
            bazaar = info.Instance;
            MethodInfo method = bazaar.GetType().Assembly.GetType("BazaarIsMyHaven.BazaarAPI")
                ?.GetMethod("SetSurvivorDonationReward", BindingFlags.Public | BindingFlags.Static,
                    null, new Type[] { typeof(string), typeof(string) }, null);
            if (method is null)
            {
                // Stripped down API: Phainon keeps whatever reward list the player already has.
                Log.Warning("BazaarIsMyHaven: no BazaarAPI.SetSurvivorDonationReward(string, string);" +
                    " no Donation Altar reward.");
                return;
            }
            // The item catalog is not built yet at this point, so the choice follows plugin
            // presence; MigrateConfig checks the catalog again after load.
            string reward = Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter")
                ? ScepterReward
                : FallbackReward;
            // The method is static, so the target is null; an exception thrown inside it leaves
            // Init as a TargetInvocationException.
            method.Invoke(null, new object[] { "Phainon", reward });
            Log.Info("BazaarIsMyHaven: Donation Altar reward default for Phainon: " + reward + ".");
            RoR2Application.onLoad += SafeMigrateConfig;
        }

        private static void SafeMigrateConfig()
        {
            try
            {
                MigrateConfig();
            }
            catch (Exception e)
            {
                Log.Warning("BazaarIsMyHaven: Donation Altar reward not updated: " + e.Message);
            }
        }

        private static void MigrateConfig()
        {
            if (!bazaar || !bazaar.Config.TryGetEntry(RewardKey, out ConfigEntry<string> entry))
            {
                Log.Info("BazaarIsMyHaven: no RewardListPhainon entry (Phainon taken out of" +
                    " RewardListAvailableCharacters?).");
                return;
            }
            // If Ancient Scepter is installed but its item is not in the catalog, an entry of
            // "ITEM_ANCIENT_SCEPTER" is moved to "Tier3 | 2xTier2".
            string reward = RoR2.ItemCatalog.FindItemIndex(ScepterReward) != ItemIndex.None
                ? ScepterReward
                : FallbackReward;
            // A null value stays null, matches none of the known values, and is treated as the
            // player's own.
            string current = entry.Value?.Trim();
            if (current == reward)
            {
                return;
            }
            // Only the untouched shipped default moves; a player's own list is never rewritten.
            if (current != OldDefaultReward && current != ScepterReward && current != FallbackReward)
            {
                Log.Info("BazaarIsMyHaven: RewardListPhainon is the player's own (" + entry.Value +
                    "); left as it is.");
                return;
            }
            entry.Value = reward;
            // The change is saved by hand when the config does not save itself on each set.
            if (!bazaar.Config.SaveOnConfigSet)
            {
                bazaar.Config.Save();
            }
            Log.Info("BazaarIsMyHaven: RewardListPhainon " + current + " -> " + reward + ".");
        }
    }
}
