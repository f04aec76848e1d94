// Stand-in for BazaarIsMyHaven (absent here): the mod's plug-in, whose config holds each survivor's Donation Altar reward list.
using BepInEx;

namespace BazaarIsMyHaven
{
    [BepInPlugin("Def.BazaarIsMyHaven", "BazaarIsMyHaven", "1.0.0")]
    public partial class BazaarIsMyHavenPlugin : BaseUnityPlugin
    {
        public static BazaarIsMyHavenPlugin Instance { get; private set; }

        private void Awake() => Instance = this;
    }
}
