/*
 * Registers the plugin's config entries with the Risk of Options menu and sets the mod's icon
 * there. Init wraps each entry in a slider or a checkbox through two local helpers that share one
 * counter, which the closing log reports. SetIcon is separate; if the icon cannot be loaded it
 * only logs a warning and returns.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using System.Runtime.CompilerServices;

namespace PhainonMod.Modules
{
    /// <summary>
    /// The in-game menu, if RiskOfOptions is installed: sliders and checkboxes for the config entries.
    /// This class references RiskOfOptions types directly, so its NoInlining methods are only called
    /// once the plugin is known to be present.
    /// </summary>
    internal static class RiskOfOptionsCompat
    {
        internal const string PluginGuid = "com.rune580.riskofoptions";

        internal const string IconPng = "texPhainonModOptionsIcon";


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Init()
        {
            var added = 0;

            void Slider(ConfigEntry<float> entry, float min, float max, float increment, string format, bool restartRequired = false)
            {
                // The file is compared by reference. An entry bound to any other ConfigFile is
                // still added, but only after a warning.
                if (!ReferenceEquals(entry.ConfigFile, Config.Shown))
                    Log.Warning($"RiskOfOptions: '{entry.Definition}' is not bound to the plugin's cfg file; its menu changes would not be saved.");
                ModSettingsManager.AddOption(new StepSliderOption(entry,
                    new StepSliderConfig { min = min, max = max, increment = increment, FormatString = format, restartRequired = restartRequired }));
                added++;
            }

            Slider(Config.stardeathWhiteout, 0f, 1f, 0.05f, "{0:0.00}");
            Slider(Config.swordSheatheDelay, 0f, 10f, 0.5f, "{0:0.0} s");
            Slider(Config.voiceVolume, 0f, 100f, 5f, "{0:0}%");

            void CheckBox(ConfigEntry<bool> entry, bool restartRequired = false)
            {
                if (!ReferenceEquals(entry.ConfigFile, Config.Shown))
                    Log.Warning($"RiskOfOptions: '{entry.Definition}' is not bound to the plugin's cfg file; its menu changes would not be saved.");
                ModSettingsManager.AddOption(new CheckBoxOption(entry,
                    new CheckBoxConfig { restartRequired = restartRequired }));
                added++;
            }
            CheckBox(Config.cinematicCamera);
            CheckBox(Config.cinematicSeesThroughWalls);
            CheckBox(Config.cinematicEffects);
            // Entries passed true are marked as needing a restart. Here those are the HUD entries
            // and the conversion table, not the cinematic or volume settings.
            CheckBox(Config.enableGauge, true);
            CheckBox(Config.showCounterBuffs, true);
            Slider(Config.gaugeScale, 0.5f, 2f, 0.05f, "{0:0.00}", true);
            CheckBox(Config.spaceSkillRow, true);
            CheckBox(Config.khaslanaHealthCard, true);
            CheckBox(Config.hideHudDuringTransform, true);
            CheckBox(Config.holdHint);
            CheckBox(Config.conversionTable, true);
            Slider(Config.itemConversionRate, 0f, 2f, 0.05f, "x{0:0.00}");

            CheckBox(Config.ignoreAllyDebuffs);
            // The count comes from the helpers, but the names in this message are written by hand
            // and must be edited together with the calls above. As called here, the count is 16.
            Log.Info($"RiskOfOptions: {added} entries added (Stardeath White-out, Sword Sheathe Delay, Voice Volume, " +
                     $"three Cinematic Camera checkboxes, eight HUD entries, Item Conversion Rate, Ignore Ally Debuffs)");
        }

        /// <summary>
        /// The icon shown next to this mod's name in Mod Options (texPhainonModOptionsIcon.png).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIcon()
        {
            var icon = UiArt.Icon(IconPng, 100f);
            // A null sprite from UiArt.Icon makes the menu keep its default icon.
            if (!icon)
            {
                Log.Warning($"RiskOfOptions: {IconPng}.png not found; the Mod Options list keeps the default icon.");
                return;
            }
            ModSettingsManager.SetModIcon(icon);
            Log.Info($"RiskOfOptions: mod icon <- {IconPng}.png ({icon.texture.width}x{icon.texture.height})");
        }
    }
}
