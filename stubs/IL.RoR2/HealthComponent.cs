// Stand-in for the generated IL hook events of RoR2.HealthComponent (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class HealthComponent
    {
        public static event ILContext.Manipulator ServerFixedUpdate { add => ILContext.StandInRun("RoR2.HealthComponent", "ServerFixedUpdate", value); remove { } }
        public static event ILContext.Manipulator TakeDamageProcess { add => ILContext.StandInRun("RoR2.HealthComponent", "TakeDamageProcess", value); remove { } }
    }
}
