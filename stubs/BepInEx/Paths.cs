// Stand-in for BepInEx (absent here): the loader's folders, plain folders under the current directory.
using System.IO;

namespace BepInEx
{
    public static partial class Paths
    {
        public static string GameRootPath => Directory.GetCurrentDirectory();
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}
