// Stand-in for RiskOfOptions (absent here): a stepped slider for a float config entry.
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using UnityEngine;

namespace RiskOfOptions.Options
{
    public partial class StepSliderOption : BaseOption
    {
        private readonly ConfigEntry<float> entry;
        private readonly StepSliderConfig config;

        public StepSliderOption(ConfigEntry<float> configEntry) : this(configEntry, new StepSliderConfig()) { }
        public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) { entry = configEntry; this.config = config; }

        public override ConfigEntryBase ConfigEntry => entry;
        public override BaseOptionConfig Config => config;

        // A value set from the menu lands on the nearest step inside the range.
        public float Value
        {
            get => entry.Value;
            set
            {
                float clamped = Mathf.Clamp(value, config.min, config.max);
                entry.Value = config.increment > 0f ? Mathf.Clamp(config.min + Mathf.Round((clamped - config.min) / config.increment) * config.increment, config.min, config.max) : clamped;
            }
        }
    }
}
