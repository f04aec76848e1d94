// Stand-in for BepInEx (absent here): the plug-in base class, a MonoBehaviour with its Info, Logger and Config.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        private static (PluginInfo info, ConfigFile config) next;

        // The host calls this before adding a plug-in; the next plug-in constructed takes this Info and Config (once).
        public static void StandInNext(PluginInfo info, ConfigFile config) => next = (info, config);

        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            (PluginInfo info, ConfigFile config) = next;
            next = default;
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>() ?? info?.Metadata
                ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute.");
            if (info == null && !Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out info))
                info = new PluginInfo { Location = GetType().Assembly.Location };
            info.Metadata ??= metadata;
            info.Dependencies = GetType().GetCustomAttributes<BepInDependency>();
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = config ?? new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
    }
}
