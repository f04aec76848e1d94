// Stand-in for BepInEx (absent here): the loader's folders, plain folders under the current directory.
using System.IO;

namespace BepInEx
{
    public static partial class Paths
    {
        public static string GameRootPath => Directory.GetCurrentDirectory();
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
        public static string PatcherPluginPath => Path.Combine(BepInExRootPath, "patchers");
        public static string CachePath => Path.Combine(BepInExRootPath, "cache");
        public static string BepInExConfigPath => Path.Combine(ConfigPath, "BepInEx.cfg");
    }
}
