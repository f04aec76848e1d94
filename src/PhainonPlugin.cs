/*
 * Sets up the whole mod in Awake in a fixed order: it stores the instance and logger, reads
 * config, loads assets, builds effects, items, buffs, states, tokens and the survivor, wires hooks
 * and network messages, and registers content packs last. Optional integrations are run only when
 * Chainloader reports that plugin as loaded, or when AncientScepterCompat.Installed is true. Each
 * one sits in its own try, so its failure only logs a warning and setup continues. Any other
 * exception stops the remaining steps, logs an error and skips the closing summary.
 */
using BepInEx;
using BepInEx.Bootstrap;
using PhainonMod.Modules;
using System;
using System.IO;
using PhainonMod.Survivors;
using PhainonMod.Content;
using PhainonMod.Hooks;
using PhainonMod.Net;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Visuals;
using PhainonMod.Components;

namespace PhainonMod
{
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Viliger.EnemiesReturns", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.Moffein.BaseVoiceoverLib", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Def.BazaarIsMyHaven", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin("com.Evlelor.PhainonMod", "PhainonMod", "1.3.4")]
    public sealed class PhainonPlugin : BaseUnityPlugin
    {
        public static PhainonPlugin Instance { get; private set; }

        private void Awake()
        {
            // Instance and the logger are set before the try, so even a failure in the first setup
            // step can be logged.
            Instance = this;
            Log.Init(Logger);

            try
            {
                Modules.Config.ReadConfig(base.Config);
                // RiskOfOptions is soft, so it may or may not be installed.
                if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
                {
                    try { RiskOfOptionsCompat.Init(); }
                    catch (Exception e) { Log.Warning("RiskOfOptions entries skipped: " + e.Message); }
                }

                // Assets are loaded from the folder that holds the plugin DLL, since Info.Location
                // is the DLL's path.
                Asset.Initialize(Path.GetDirectoryName(Info.Location));
                // Setting the icon is a separate guarded step after Asset.Initialize, so an icon
                // failure keeps the options entries registered earlier.
                if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
                {
                    try { RiskOfOptionsCompat.SetIcon(); }
                    catch (Exception e) { Log.Warning("RiskOfOptions icon skipped: " + e.Message); }
                }
                PhainonSounds.Init();
                bool voiceoverLib = Chainloader.PluginInfos.ContainsKey("com.Moffein.BaseVoiceoverLib");
                // PhainonVoice.Init runs in every case and is told whether the voiceover library
                // is loaded; VoiceoverCompat.Init runs only when it is.
                PhainonVoice.Init(voiceoverLib);
                if (voiceoverLib)
                {
                    try { VoiceoverCompat.Init(); }
                    catch (Exception e) { Log.Warning("Voice lines skipped: " + e.Message); }
                }
                PhainonEffects.Create();
                PhainonItems.Create();
                PhainonHudGauge.Init();
                KhaslanaHealthCard.Init();
                ConversionTable.Init();
                // Writes the conversion table summary as soon as ConversionTable.Init has run.
                Log.Info(string.Concat("Conversion table: ", PanelFonts.Summary, "."));

                PhainonBuffs.Create();
                States.RegisterStates();
                Tokens.AddTokens();
                // AncientScepterCompat.Init runs unguarded and before the survivor exists.
                // Registering the scepter skill waits until after PhainonSurvivor.Create and needs
                // Installed to be true.
                AncientScepterCompat.Init();
                PhainonSurvivor.Create();

                if (AncientScepterCompat.Installed)
                {
                    try { AncientScepterCompat.Register(); }
                    catch (Exception e) { Log.Warning("AncientScepter: Beginning of the End not registered: " + e.Message); }
                }
                if (Chainloader.PluginInfos.ContainsKey("Def.BazaarIsMyHaven"))
                {
                    try { BazaarCompat.Init(); }
                    catch (Exception e) { Log.Warning("BazaarIsMyHaven: Donation Altar reward skipped: " + e.Message); }
                }
                PhainonEntrance.Create();
                PhainonDeath.Wire();
                PhainonUmbra.CreateMaster();
                PhainonHooks.Init();
                // Three network message types are registered once, after hooks are in place.
                FormStateNet.Register();
                ScourgeNet.Register();
                HealthResyncNet.Register();
                // Content packs are built last, after every body, master, state, skill, item and
                // buff above has been created.
                new ContentPacks().Initialize();
            }
            catch (Exception e)
            {
                // The interpolated exception includes its stack trace. Returning skips the load
                // summary, and steps that already ran are not undone.
                Log.Error($"PhainonMod failed to load: {e}");
                return;
            }

            // The counts come from the registries filled during setup, so they show what was
            // actually built.
            Log.Info($"PhainonMod 1.3.4 loaded: " +
                $"{States.entityStates.Count} entity states, " +
                $"{Skills.skillDefs.Count} skill defs, {PhainonItems.All.Count} items, " +
                $"{PhainonBuffs.All.Count} buffs, " +
                $"{Prefabs.bodyPrefabs.Count} bodies, {Prefabs.masterPrefabs.Count} masters.");
        }
    }
}
