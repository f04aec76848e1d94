// Stand-in for the generated IL hook events of RoR2.CharacterAI.DroneAssemblyStation (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.CharacterAI
{
    public static partial class DroneAssemblyStation
    {
        public static event ILContext.Manipulator OfferItem { add => ILContext.StandInRun("RoR2.CharacterAI.DroneAssemblyStation", "OfferItem", value); remove { } }
    }
}
