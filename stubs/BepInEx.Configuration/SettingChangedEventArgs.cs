// Stand-in for BepInEx (absent here): which setting of a ConfigFile changed.
using System;

namespace BepInEx.Configuration
{
    public sealed partial class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }
}
