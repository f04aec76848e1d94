// Stand-in for BazaarIsMyHaven (absent here): its public API, which sets a survivor's default Donation Altar reward list.
using BepInEx.Configuration;

namespace BazaarIsMyHaven
{
    public static partial class BazaarAPI
    {
        // The survivor's entry "RewardList<survivor>" in section "11 Donate", with this reward as its default: a list the
        // player already wrote in the file stays.
        public static void SetSurvivorDonationReward(string survivor, string reward)
        {
            ConfigEntry<string> entry = BazaarIsMyHavenPlugin.Instance.Config.Bind("11 Donate", "RewardList" + survivor, reward,
                "Donation Altar reward list for " + survivor + ".");
            BazaarIsMyHavenPlugin.Instance.Logger.LogInfo($"Donation reward for {survivor}: {entry.Value} (default {reward})");
        }
    }
}
