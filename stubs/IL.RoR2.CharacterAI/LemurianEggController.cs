// Stand-in for the generated IL hook events of RoR2.CharacterAI.LemurianEggController (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.CharacterAI
{
    public static partial class LemurianEggController
    {
        public static event ILContext.Manipulator OfferItem { add => ILContext.StandInRun("RoR2.CharacterAI.LemurianEggController", "OfferItem", value); remove { } }
    }
}
