// Stand-in for the generated IL hook events of RoR2.SoulExtractionController (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class SoulExtractionController
    {
        public static event ILContext.Manipulator CanSoulBeExtracted { add => ILContext.StandInRun("RoR2.SoulExtractionController", "CanSoulBeExtracted", value); remove { } }
    }
}
