// Stand-in for RiskOfOptions (absent here): a checkbox for a bool config entry.
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;

namespace RiskOfOptions.Options
{
    public partial class CheckBoxOption : BaseOption
    {
        private readonly ConfigEntry<bool> entry;
        private readonly CheckBoxConfig config;

        public CheckBoxOption(ConfigEntry<bool> configEntry) : this(configEntry, new CheckBoxConfig()) { }
        public CheckBoxOption(ConfigEntry<bool> configEntry, CheckBoxConfig config) { entry = configEntry; this.config = config; }

        public override ConfigEntryBase ConfigEntry => entry;
        public override BaseOptionConfig Config => config;
        public bool Value { get => entry.Value; set => entry.Value = value; }
    }
}
