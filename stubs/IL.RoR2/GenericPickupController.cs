// Stand-in for the generated IL hook events of RoR2.GenericPickupController (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class GenericPickupController
    {
        public static event ILContext.Manipulator HandlePickupMessage { add => ILContext.StandInRun("RoR2.GenericPickupController", "HandlePickupMessage", value); remove { } }
        public static event ILContext.Manipulator OnTriggerStay { add => ILContext.StandInRun("RoR2.GenericPickupController", "OnTriggerStay", value); remove { } }
    }
}
