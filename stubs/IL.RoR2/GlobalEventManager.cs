// Stand-in for the generated IL hook events of RoR2.GlobalEventManager (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class GlobalEventManager
    {
        public static event ILContext.Manipulator OnCharacterDeath { add => ILContext.StandInRun("RoR2.GlobalEventManager", "OnCharacterDeath", value); remove { } }
    }
}
