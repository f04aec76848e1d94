// Stand-in for BepInEx (absent here): a setting's section and key.
using System;

namespace BepInEx.Configuration
{
    public partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            // BepInEx also rejects tab, backslash and quote characters in a section or key; this
            // stub does not.
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(new[] { '=', '\n', '\r', '[', ']' }) >= 0 || key.Trim() != key)
                throw new ArgumentException("Invalid config key: '" + key + "'");
            if (section == null || section.IndexOfAny(new[] { '=', '\n', '\r', '[', ']' }) >= 0 || section.Trim() != section)
                throw new ArgumentException("Invalid config section: '" + section + "'");
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }
}
