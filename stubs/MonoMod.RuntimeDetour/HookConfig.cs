// Stand-in for MonoMod.RuntimeDetour (absent here): options of a Hook (ordering and manual apply).
using System.Collections.Generic;

namespace MonoMod.RuntimeDetour
{
    public partial struct HookConfig
    {
        public bool ManualApply;
        public int Priority;
        public string ID;
        public IEnumerable<string> Before;
        public IEnumerable<string> After;
    }
}
