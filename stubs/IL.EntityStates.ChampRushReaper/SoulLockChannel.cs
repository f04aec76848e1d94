// Stand-in for the generated IL hook events of EntityStates.ChampRushReaper.SoulLockChannel (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.EntityStates.ChampRushReaper
{
    public static partial class SoulLockChannel
    {
        public static event ILContext.Manipulator SpawnSigils { add => ILContext.StandInRun("EntityStates.ChampRushReaper.SoulLockChannel", "SpawnSigils", value); remove { } }
    }
}
