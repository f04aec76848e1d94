// Stand-in for the generated IL hook events of RoR2.Stats.StatManager (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.Stats
{
    public static partial class StatManager
    {
        public static event ILContext.Manipulator OnServerItemGiven { add => ILContext.StandInRun("RoR2.Stats.StatManager", "OnServerItemGiven", value); remove { } }
    }
}
