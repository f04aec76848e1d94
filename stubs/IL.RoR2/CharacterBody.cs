// Stand-in for the generated IL hook events of RoR2.CharacterBody (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class CharacterBody
    {
        public static event ILContext.Manipulator AddMultiKill { add => ILContext.StandInRun("RoR2.CharacterBody", "AddMultiKill", value); remove { } }
        public static event ILContext.Manipulator RecalculateStats { add => ILContext.StandInRun("RoR2.CharacterBody", "RecalculateStats", value); remove { } }
    }
}
