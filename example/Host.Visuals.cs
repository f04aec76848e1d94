// The start's commands for the visual jobs: change a setting as the player would, and list the effects shown.
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using RoR2;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // setting <Section>/<Key> [value]: prints a setting of the plug-in and, given a value, sets it first.
        void Command_setting(string[] words)
        {
            ConfigEntryBase entry = Setting(words[1]);
            if (entry == null) { Console.WriteLine("no setting " + words[1]); return; }
            if (words.Length > 2) entry.SetSerializedValue(string.Join(" ", words.Skip(2)));
            Console.WriteLine($"setting {entry.Definition.Section}/{entry.Definition.Key} = {entry.GetSerializedValue()}");
        }

        /// <summary>A setting the plug-in bound, by "Section/Key" (in its own file or its unsaved defaults).</summary>
        public ConfigEntryBase Setting(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string section = path.Substring(0, slash).Replace('_', ' '), key = path.Substring(slash + 1).Replace('_', ' ');
            // The entries are the ConfigEntry fields of the plug-in's settings class, as a settings page reads them.
            Type settings = Plugin.GetType().Assembly.GetType("PhainonMod.Modules.Config");
            return settings.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(f => f.GetValue(null) as ConfigEntryBase)
                .FirstOrDefault(e => e != null && string.Equals(e.Definition.Section, section, StringComparison.OrdinalIgnoreCase)
                                     && string.Equals(e.Definition.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        // effects: each effect prefab shown through the EffectManager so far, with its count.
        void Command_effects(string[] words)
        {
            var shown = EffectManager.StandInSpawnedByPrefab.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => $"{p.Key} x{p.Value}").ToList();
            Console.WriteLine("effects: " + (shown.Count > 0 ? string.Join(", ", shown) : "none"));
        }
    }
}
