// Stand-in for BepInEx (absent here): the registry of log sources.
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public static partial class Logger
    {
        public static readonly List<ManualLogSource> Sources = new List<ManualLogSource>();

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }
    }
}
