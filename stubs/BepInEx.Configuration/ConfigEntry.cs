// Stand-in for BepInEx (absent here): one typed setting; setting Value clamps, raises SettingChanged and saves.
using System;

namespace BepInEx.Configuration
{
    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        public event EventHandler SettingChanged;
        private T typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            typedValue = (T)DefaultValue;
        }

        public T Value
        {
            get => typedValue;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(typedValue, value)) return;
                typedValue = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }
}
