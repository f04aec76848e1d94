// Stand-in for the generated IL hook events of EntityStates.AI.Walker.Combat (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.EntityStates.AI.Walker
{
    public static partial class Combat
    {
        public static event ILContext.Manipulator UpdateAI { add => ILContext.StandInRun("EntityStates.AI.Walker.Combat", "UpdateAI", value); remove { } }
    }
}
