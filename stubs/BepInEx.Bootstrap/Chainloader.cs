// Stand-in for BepInEx (absent here): the loaded plug-ins by GUID, filled by the host.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
