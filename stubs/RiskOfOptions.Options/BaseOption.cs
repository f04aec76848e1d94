// Stand-in for RiskOfOptions (absent here): one menu option bound to a config entry.
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;

namespace RiskOfOptions.Options
{
    public abstract partial class BaseOption
    {
        public string ModGuid { get; internal set; }
        public string ModName { get; internal set; }
        public abstract ConfigEntryBase ConfigEntry { get; }
        public abstract BaseOptionConfig Config { get; }
        public string Category => string.IsNullOrEmpty(Config.category) ? ConfigEntry.Definition.Section : Config.category;
        public string Name => string.IsNullOrEmpty(Config.name) ? ConfigEntry.Definition.Key : Config.name;
        public string Description => string.IsNullOrEmpty(Config.description) ? ConfigEntry.Description.Description : Config.description;
    }
}
