// Stand-in for BepInEx (absent here): what the loader knows of a loaded plug-in.
using System.Collections.Generic;

namespace BepInEx
{
    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public string Location { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        public IEnumerable<BepInDependency> Dependencies { get; set; } = new List<BepInDependency>();

        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }
}
