// Settings and optional mods: the stand-in plug-ins of the optional mods that have one, and commands that show the mod
// settings page (RiskOfOptions) and the voice (BaseVoiceoverLib).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // The optional mods' plug-in classes, loaded like BepInEx loads a plug-in when their flag lists them.
        static readonly Type[] StandInMods = { typeof(AncientScepter.AncientScepterMain), typeof(BazaarIsMyHaven.BazaarIsMyHavenPlugin) };

        static partial void LoadStandInMod(PluginInfo info, string folder)
        {
            Type type = StandInMods.FirstOrDefault(t => t.GetCustomAttribute<BepInPlugin>().GUID == info.Metadata.GUID);
            if (type == null) return;
            info.Location = type.Assembly.Location;
            BaseUnityPlugin.StandInNext(info, new ConfigFile(Path.Combine(folder, "config", info.Metadata.GUID + ".cfg"), true));
            new GameObject(info.Metadata.Name).AddComponent(type);
        }

        // `options`: the mod settings page (RiskOfOptions), per mod its icon and options with their values.
        void Command_options(string[] words)
        {
            foreach (var mod in RiskOfOptions.ModSettingsManager.StandInOptions.GroupBy(o => o.ModGuid))
            {
                RiskOfOptions.ModSettingsManager.StandInIcons.TryGetValue(mod.Key, out Sprite icon);
                Console.WriteLine($"options {mod.Key}: {mod.Count()} option(s), icon {(icon ? icon.name : "none")}");
                foreach (var option in mod)
                    Console.WriteLine($"option [{option.Category}] {option.Name} = {option.ConfigEntry.BoxedValue} ({option.GetType().Name})");
            }
            if (RiskOfOptions.ModSettingsManager.StandInOptions.Count == 0) Console.WriteLine("options: none");
        }

        // `voice [lobby]`: the voice volume and the voice lines posted so far; `lobby` first picks Phainon in the character
        // select, which runs the registered voiceovers' lobby actions on his display.
        void Command_voice(string[] words)
        {
            if (words.Length > 1 && words[1] == "lobby")
            {
                SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab && s.bodyPrefab.name == "PhainonBody");
                var display = survivor.displayPrefab ? (GameObject)UnityEngine.Object.Instantiate(survivor.displayPrefab) : new GameObject("PhainonDisplay");
                foreach (var info in BaseVoiceoverLib.VoiceoverInfo.voiceoverList.Where(v => v.bodyName == "PhainonBody")) info.StandInSelect(display);
                Console.WriteLine("picked Phainon in the lobby");
            }
            Plugin.Config.TryGetEntry("Sound", "Voice Volume", out ConfigEntry<float> volume);
            Console.WriteLine($"voice volume {AkSoundEngine.StandInGetRTPCValue("Volume_PhainonVoice"):0.#} (config {volume?.Value}), voiceovers {BaseVoiceoverLib.VoiceoverInfo.voiceoverList.Count}, body voice {(Body && Body.GetComponent<BaseVoiceoverLib.BaseVoiceoverComponent>() ? "yes" : "no")}");
            var lines = AkSoundEngine.StandInPlaying.OrderBy(p => p.Key).Select(p => p.Value).Where(n => n.Contains("VO_")).ToList();
            Console.WriteLine("voice lines: " + (lines.Count > 0 ? string.Join(", ", lines) : "none"));
        }
    }
}
