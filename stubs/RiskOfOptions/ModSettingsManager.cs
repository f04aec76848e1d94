// Stand-in for RiskOfOptions (absent here): the mod settings menu's registry of options and icons per mod.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static partial class ModSettingsManager
    {
        public static readonly List<BaseOption> StandInOptions = new List<BaseOption>();
        public static readonly Dictionary<string, Sprite> StandInIcons = new Dictionary<string, Sprite>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddOption(BaseOption option) => AddOption(option, ModOf(Assembly.GetCallingAssembly()));
        public static void AddOption(BaseOption option, string modGuid, string modName)
        {
            option.ModGuid = modGuid;
            option.ModName = modName;
            // Only recorded; RiskOfOptions also adds the option to the mod's settings page.
            StandInOptions.Add(option);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetModIcon(Sprite iconSprite) => SetModIcon(iconSprite, ModOf(Assembly.GetCallingAssembly()));
        /// <summary>
        /// modName is ignored here; RiskOfOptions uses it to name a mod entry it creates.
        /// </summary>
        public static void SetModIcon(Sprite iconSprite, string modGuid, string modName) => StandInIcons[modGuid] = iconSprite;

        private static void AddOption(BaseOption option, (string guid, string name) mod) => AddOption(option, mod.guid, mod.name);
        private static void SetModIcon(Sprite iconSprite, (string guid, string name) mod) => SetModIcon(iconSprite, mod.guid, mod.name);

        // The calling mod is the loaded plug-in whose class lives in the calling assembly.
        private static (string guid, string name) ModOf(Assembly assembly)
        {
            foreach (var info in Chainloader.PluginInfos.Values)
                if (info.Instance && info.Instance.GetType().Assembly == assembly)
                    return (info.Metadata.GUID, info.Metadata.Name);
            string name = assembly.GetName().Name;
            return (name, name);
        }
    }
}
