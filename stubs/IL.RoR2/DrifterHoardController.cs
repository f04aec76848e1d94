// Stand-in for the generated IL hook events of RoR2.DrifterHoardController (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class DrifterHoardController
    {
        public static event ILContext.Manipulator InsertItem { add => ILContext.StandInRun("RoR2.DrifterHoardController", "InsertItem", value); remove { } }
    }
}
