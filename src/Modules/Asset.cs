/*
 * Sets up the mod's content in a fixed order: it loads phainon.bundle from the plugin folder,
 * reports on a probe prefab, loads clip and camera data, then registers every .bnk soundbank found
 * beside the DLL. Each step logs its failure and returns, so a missing or broken file leaves the
 * mod running on placeholder visuals and the remaining steps still run. Bundle and
 * BundleAssetNames are set only by Initialize, so HasBundleAsset and LoadBundleAsset find nothing
 * until it has run. Load<T> reads game assets through Addressables first and falls back to
 * LegacyResourcesAPI when that yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace PhainonMod.Modules
{
    // Asset access point for the content layer: the mod's asset bundle, its soundbanks, and game assets
    // loaded through Addressables or RoR2.LegacyResourcesAPI. A missing asset is logged as an error.
    internal static class Asset
    {
        // Distributed next to the DLL.
        internal const string BundleFileName = "phainon.bundle";

        /// <summary>
        /// Loaded at startup only to report whether the bundle's components resolve to the game's
        /// own types.
        /// </summary>
        internal const string ProbePrefabName = "PhainonProbe";

        /// <summary>
        /// Set by Initialize; null before it runs.
        /// </summary>
        internal static string pluginDirectory;

        /// <summary>
        /// Null when the file is absent, when LoadFromFile threw, or when Unity returned null;
        /// every bundle read tests it first.
        /// </summary>
        internal static AssetBundle Bundle { get; private set; }

        // Asset names as returned by Bundle.GetAllAssetNames().
        internal static string[] BundleAssetNames { get; private set; } = new string[0];

        internal static void Initialize(string pluginDir)
        {
            pluginDirectory = pluginDir;
            // Must come before CheckProbe, which returns at once when Bundle is null.
            LoadBundle(pluginDir);
            CheckProbe();
            PhainonMod.Visuals.ClipData.Load();
            PhainonMod.Visuals.CameraTracks.Load();
            // Soundbanks come from loose files, so they load whether or not the bundle did.
            LoadSoundbanks(pluginDir);
        }

        private static void LoadBundle(string pluginDir)
        {
            string bundlePath = Path.Combine(pluginDir, BundleFileName);
            if (!File.Exists(bundlePath))
            {
                Log.Warning("Asset: " + BundleFileName + " not found next to the DLL; placeholder visuals only");
                return;
            }
            // LoadFromFile can throw; catching it keeps initialization going with Bundle still
            // null.
            try
            {
                Bundle = AssetBundle.LoadFromFile(bundlePath);
            }
            catch (Exception e)
            {
                // Bundle stays null.
                Log.Error("Asset: loading " + bundlePath + " threw " + e.GetType().Name + ": " + e.Message +
                    "; placeholder visuals only");
                return;
            }
            if (!Bundle)
            {
                // Unity returns null for a corrupt or truncated file.
                Log.Error("Asset: Unity could not load " + bundlePath + "; placeholder visuals only");
                return;
            }
            // Replaced only after a successful load, so on any failure it stays an empty array and
            // HasBundleAsset's loop simply finds nothing.
            BundleAssetNames = Bundle.GetAllAssetNames();
            Log.Info($"Asset: Loaded {BundleFileName}: {BundleAssetNames.Length} assets");
        }

        private static void CheckProbe()
        {
            if (!Bundle)
            {
                return;
            }
            // A missing probe is already logged as an error by LoadBundleAsset, so no report line
            // is written.
            GameObject probe = LoadBundleAsset<GameObject>(ProbePrefabName);
            if (probe)
            {
                Log.Info("Asset: probe " + ProbePrefabName + ": " + ProbeReport(probe));
            }
        }

        /// <summary>
        /// Builds a one-line report, for example "ChildLocator=missing ProbeA=-1 ProbeB=-1
        /// RagdollController=ok DynamicBone=ok Animator=ok" when no ChildLocator of the game's type
        /// is found; the indices stay -1 unless a typed locator exists.
        /// </summary>
        internal static string ProbeReport(GameObject probe)
        {
            if (!probe)
            {
                return "<null>";
            }
            string locatorType = "missing";
            int probeA = -1;
            int probeB = -1;
            ChildLocator locator = probe.GetComponent<ChildLocator>();
            if (locator)
            {
                locatorType = locator.GetType().AssemblyQualifiedName;
                probeA = locator.FindChildIndex("ProbeA");
                probeB = locator.FindChildIndex("ProbeB");
            }
            else
            {
                // A lookup by type name can find a component that the typed lookup missed; its
                // assembly-qualified name then shows in the report.
                Component nativeLocator = probe.GetComponent("ChildLocator");
                if (nativeLocator)
                {
                    locatorType = nativeLocator.GetType().AssemblyQualifiedName;
                }
            }
            return $"ChildLocator={locatorType} ProbeA={probeA} ProbeB={probeB}" +
                $" RagdollController={OkOrMissing(probe.GetComponent<RagdollController>())}" +
                $" DynamicBone={OkOrMissing(probe.GetComponent<DynamicBone>())}" +
                $" Animator={OkOrMissing(probe.GetComponent<Animator>())}";
        }

        private static string OkOrMissing(Component component)
        {
            return component ? "ok" : "missing";
        }

        private static void LoadSoundbanks(string pluginDir)
        {
            string[] paths;
            try
            {
                // Lists only the top level of the plugin folder; a missing or unreadable folder is
                // logged and no bank is loaded.
                paths = Directory.GetFiles(pluginDir, "*.bnk");
            }
            catch (Exception e)
            {
                Log.Error("Asset: cannot list soundbanks in " + pluginDir + ": " + e.GetType().Name + ": " + e.Message);
                return;
            }
            foreach (string path in paths)
            {
                LoadSoundbank(path);
            }
        }

        // Registered soundbank ids by file name.
        internal static readonly Dictionary<string, uint> RegisteredSoundbanks =
            new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);

        private static void LoadSoundbank(string path)
        {
            try
            {
                // Reads the whole file and hands its bytes to R2API, which returns the bank id.
                uint soundBankId = R2API.SoundAPI.SoundBanks.Add(File.ReadAllBytes(path));
                // Keyed by file name alone, compared case-insensitively, so a later bank with the
                // same name replaces the earlier id.
                RegisteredSoundbanks[Path.GetFileName(path)] = soundBankId;
                Log.Info($"Asset: Soundbank {Path.GetFileName(path)}: id {soundBankId}");
            }
            catch (Exception e)
            {
                // No Id and no entry for the failing file; other banks still load.
                Log.Error("Asset: Soundbank " + Path.GetFileName(path) + " failed: " + e.GetType().Name +
                    ": " + e.Message);
            }
        }

        // True if an asset name exists in phainon.bundle (case-insensitive basename match; false if Bundle
        // is null).
        internal static bool HasBundleAsset(string name)
        {
            if (!Bundle || string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (string assetName in BundleAssetNames)
            {
                // Bundle names carry a path and an extension: an entry ending in
                // "/phainonprobe.prefab" reduces to "phainonprobe", which matches "PhainonProbe"
                // ignoring case.
                if (string.Equals(Path.GetFileNameWithoutExtension(assetName), name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Loads name from phainon.bundle (Bundle path only; no Addressables fallback).
        internal static T LoadBundleAsset<T>(string name) where T : UnityEngine.Object
        {
            if (!Bundle)
            {
                // This error is logged on every call made while the bundle is absent.
                Log.Error("Asset: cannot load " + typeof(T).Name + " '" + name + "': " + BundleFileName + " is not loaded");
                return default(T);
            }
            try
            {
                // Gives null when nothing of type T has that name, which the check below turns
                // into a logged error.
                T asset = Bundle.LoadAsset<T>(name);
                if (!asset)
                {
                    Log.Error("Asset: " + typeof(T).Name + " '" + name + "' not found in " + BundleFileName);
                    return default(T);
                }
                return asset;
            }
            catch (Exception e)
            {
                Log.Error("Asset: loading " + typeof(T).Name + " '" + name + "' from " + BundleFileName + " threw " +
                    e.GetType().Name + ": " + e.Message);
                return default(T);
            }
        }

        // Load order: Addressables by key -> RoR2.LegacyResourcesAPI by legacyPath.
        internal static T Load<T>(string key, string legacyPath = null) where T : UnityEngine.Object
        {
            // Addressables by key.
            T asset = null;
            // An empty or null key skips Addressables and goes straight to the legacy path.
            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    // WaitForCompletion blocks until the load finishes; a throw is only a warning
                    // because the legacy path may still succeed.
                    asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
                }
                catch (Exception e)
                {
                    Log.Warning("Addressables load failed for '" + key + "' (" + typeof(T).Name + "): "
                        + e.GetType().Name + ": " + e.Message);
                }
            }
            // LegacyResourcesAPI by legacyPath.
            if (!asset && !string.IsNullOrEmpty(legacyPath))
            {
                try
                {
                    asset = RoR2.LegacyResourcesAPI.Load<T>(legacyPath);
                }
                catch (Exception e)
                {
                    Log.Warning("LegacyResourcesAPI load failed for '" + legacyPath + "': "
                        + e.GetType().Name + ": " + e.Message);
                }
                // Logged only when the fallback supplied the asset.
                if (asset)
                {
                    Log.Info("Loaded '" + legacyPath + "' through the legacy fallback.");
                }
            }
            // The error is logged only when both routes failed; Load<GameObject>("", null), for
            // example, logs "Asset not found: GameObject ''" and returns null.
            if (!asset)
            {
                Log.Error("Asset not found: " + typeof(T).Name + " '" + key + "'"
                    + (legacyPath != null ? " / '" + legacyPath + "'" : ""));
            }
            return asset;
        }

        internal static List<RoR2.EffectDef> effectDefs = new List<RoR2.EffectDef>();
    }
}
